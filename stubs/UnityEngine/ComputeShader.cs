// Stand-in for UnityEngine.ComputeShader: kernels are looked up by name and parameters kept; Dispatch runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ComputeShader : Object
    {
        private readonly List<string> m_Kernels = new List<string>();
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public ComputeShader() { }

        /// <summary>A shader with the given kernel names (what a loaded .compute asset declares).</summary>
        public ComputeShader(params string[] kernels) { m_Kernels.AddRange(kernels); }

        /// <summary>
        /// Not in Unity's ComputeShader: it counts Dispatch calls.
        /// </summary>
        public int DispatchCount { get; private set; }

        public bool HasKernel(string name) => m_Kernels.Contains(name);

        public int FindKernel(string name)
        {
            int index = m_Kernels.IndexOf(name);
            if (index < 0) throw new System.ArgumentException($"Kernel '{name}' not found.");
            return index;
        }

        /// <summary>
        /// kernelIndex is ignored, so a buffer set for one kernel is seen by all; Unity binds it to
        /// the given kernel only.
        /// </summary>
        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer) => m_Values[nameID] = buffer;
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) => m_Values[Shader.PropertyToID(name)] = buffer;
        public void SetFloat(int nameID, float val) => m_Values[nameID] = val;
        public void SetFloat(string name, float val) => m_Values[Shader.PropertyToID(name)] = val;
        public void SetInt(int nameID, int val) => m_Values[nameID] = val;
        public void SetInt(string name, int val) => m_Values[Shader.PropertyToID(name)] = val;
        public void SetVector(int nameID, Vector4 val) => m_Values[nameID] = val;
        public void SetVector(string name, Vector4 val) => m_Values[Shader.PropertyToID(name)] = val;
        public void SetVectorArray(int nameID, Vector4[] values) => m_Values[nameID] = values;
        public void SetVectorArray(string name, Vector4[] values) => m_Values[Shader.PropertyToID(name)] = values;
        public void SetMatrix(int nameID, Matrix4x4 val) => m_Values[nameID] = val;

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) => DispatchCount++;
    }
}
