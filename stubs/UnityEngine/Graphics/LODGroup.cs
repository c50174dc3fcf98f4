// Stand-in for UnityEngine.LODGroup: its levels as values.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        LOD[] m_Lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public int lodCount => m_Lods.Length;
        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }
        public LOD[] GetLODs() => (LOD[])m_Lods.Clone();
        public void SetLODs(LOD[] lods) => m_Lods = (LOD[])lods.Clone();
        public void RecalculateBounds() { }
        /// <summary>
        /// Does nothing here, unlike Unity, which forces that level.
        /// </summary>
        public void ForceLOD(int index) { }
    }
}
