/*
 * Spawns one mirror from a prefab at a configured pose and pushes render target and background
 * settings into the new instance. SpawnMirror is the entry point: it applies the external render
 * texture first, when one is set, and then the background described by this component's own
 * fields. DestroyMirror removes the spawned object and clears the reference.
 */
using Elrenex.Features.Client.Mirror;
using UnityEngine;

namespace Elrenex.Features.Client.UserHome
{
    public class MirrorManager : MonoBehaviour
    {
        [Header("Mirror Prefab")] [SerializeField]
        private MirrorDisplay mirrorPrefab;

        [SerializeField] private Vector3 mirrorPosition = new Vector3(0f, 1.5f, -2f);

        [SerializeField] private Quaternion mirrorRotation = Quaternion.identity;

        [SerializeField] private RenderTexture externalRenderTexture;

        [Header("Background Settings")] [SerializeField]
        private MirrorCamera.BackgroundType backgroundType = MirrorCamera.BackgroundType.Color;

        [SerializeField] private Color mirrorBackgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
        [SerializeField] private Texture mirrorBackgroundTexture;

        private MirrorDisplay _mirrorInstance;

        public void SpawnMirror()
        {
            if (mirrorPrefab == null)
            {
                Debug.LogError("Mirror prefab is not assigned!");
                return;
            }

            // The pose comes from the serialized position and rotation, in world space.
            _mirrorInstance = Instantiate(mirrorPrefab, mirrorPosition, mirrorRotation);
            _mirrorInstance.name = "Mirror";
            if (externalRenderTexture != null)
            {
                _mirrorInstance.SetExternalRenderTexture(externalRenderTexture);
            }

            ApplyBackground();

            Debug.Log("Mirror spawned and configured successfully!");
        }

        private void ApplyBackground()
        {
            if (_mirrorInstance == null) return;

            switch (backgroundType)
            {
                case MirrorCamera.BackgroundType.Color:
                    _mirrorInstance.SetBackgroundColor(mirrorBackgroundColor);
                    break;
                case MirrorCamera.BackgroundType.Texture:
                    // Texture mode with no texture assigned falls back to the colour, so this path
                    // never hands a null texture to the mirror.
                    if (mirrorBackgroundTexture != null)
                    {
                        _mirrorInstance.SetBackgroundTexture(mirrorBackgroundTexture);
                    }
                    else
                    {
                        _mirrorInstance.SetBackgroundColor(mirrorBackgroundColor);
                    }

                    break;
            }
        }

        public MirrorDisplay GetMirrorInstance()
        {
            return _mirrorInstance;
        }

        public void DestroyMirror()
        {
            if (_mirrorInstance != null)
            {
                // The whole GameObject is destroyed, not only the component; clearing the field
                // makes GetMirrorInstance return null afterwards.
                Destroy(_mirrorInstance.gameObject);
                _mirrorInstance = null;
            }
        }
    }
}
