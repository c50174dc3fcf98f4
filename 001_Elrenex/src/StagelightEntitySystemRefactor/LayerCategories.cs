/*
 * Records a layer category and component type for a stage light object and keeps its material
 * field in sync with a renderer's material. For Shader-typed components, Start and OnValidate copy
 * the first non-null shared material from this object's renderer, or else from a child renderer,
 * into the material field. ResolveMaterial does the same refresh on demand and then returns the
 * field.
 */
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    public class LayerCategories : MonoBehaviour
    {
        public StageLightLayerType TypeLayer;
        public StageLightComponentType TypeComponent;
        public Material material;

        /// <summary>
        /// Any value other than Background, Structure or Kinetic, such as an undefined integer cast
        /// to the enum, reads as None here; RuntimeComponentType does the same for Beam and Shader.
        /// </summary>
        public StageLightLayerType RuntimeLayerType => ToStageLightLayerType(TypeLayer);
        public StageLightComponentType RuntimeComponentType => ToStageLightComponentType(TypeComponent);

        private void Start()
        {
            // Only Shader-typed objects pull their material from a renderer; Beam and None keep
            // whatever material was assigned in the inspector.
            if (RuntimeComponentType == StageLightComponentType.Shader)
                CacheRendererMaterial();
        }

        private void OnValidate()
        {
            // Repeats the refresh whenever serialized values change in the editor, so the
            // inspector field follows the renderer.
            if (RuntimeComponentType == StageLightComponentType.Shader)
                CacheRendererMaterial();
        }

        // Caches the current shared material from the attached renderer.
        private void CacheRendererMaterial()
        {
            var currentMaterial = GetFirstSharedMaterial(GetComponent<Renderer>());
            // Fall back to a renderer on a child, including inactive ones.
            if (currentMaterial == null)
                currentMaterial = GetFirstSharedMaterial(GetComponentInChildren<Renderer>(true));

            // If neither renderer yields a material, the existing field value is kept rather than
            // cleared.
            if (currentMaterial != null && material != currentMaterial)
                material = currentMaterial;
        }

        // Returns the first non-null shared material exposed by the renderer.
        private static Material GetFirstSharedMaterial(Renderer renderer)
        {
            if (renderer == null)
                return null;

            var sharedMaterials = renderer.sharedMaterials;
            // For shared materials [null, A, B], this returns A.
            for (var index = 0; index < sharedMaterials.Length; index++)
            {
                if (sharedMaterials[index] != null)
                    return sharedMaterials[index];
            }

            return null;
        }

        public Material ResolveMaterial()
        {
            // This refresh runs whatever the component type, so it can also overwrite the field on
            // Beam or None objects.
            CacheRendererMaterial();
            return material;
        }

        private static StageLightLayerType ToStageLightLayerType(StageLightLayerType value)
        {
            return value switch
            {
                StageLightLayerType.Background => StageLightLayerType.Background,
                StageLightLayerType.Structure => StageLightLayerType.Structure,
                StageLightLayerType.Kinetic => StageLightLayerType.Kinetic,
                _ => StageLightLayerType.None
            };
        }

        private static StageLightComponentType ToStageLightComponentType(StageLightComponentType value)
        {
            return value switch
            {
                StageLightComponentType.Beam => StageLightComponentType.Beam,
                StageLightComponentType.Shader => StageLightComponentType.Shader,
                _ => StageLightComponentType.None
            };
        }
    }
}
