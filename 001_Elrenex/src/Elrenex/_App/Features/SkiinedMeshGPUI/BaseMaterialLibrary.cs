using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    /// <summary>If the user doesn't select a custom material, use this default instead. In order for the material to work, it MUST use gpu instancing in built and editor mode.</summary>
    public static class BaseMaterialLibrary
    {
        public static Material CreateDefault()
        {
            // Shader.Find finds only shaders included in the build; instancing must stay enabled
            // for instanced drawing.
            Shader shader = Shader.Find("Instanced/URPInstancedMesh");
            Material mat = new Material(shader)
            {
                enableInstancing = true
            };

            return mat;
        }
    }
}
