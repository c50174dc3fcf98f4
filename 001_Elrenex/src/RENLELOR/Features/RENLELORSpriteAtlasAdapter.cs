/*
 * Keeps a SpriteAtlas reference and a sprite name on an object that must also carry an Image.
 * RequireComponent makes Unity add that Image when this component is added.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D; // Required for accessing Sprite Atlas in Play Mode

namespace RENLELOR.Features
{
    [RequireComponent(typeof(Image))]
    public class RENLELORSpriteAtlasAdapter : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Reference to the Sprite Atlas containing the desired sprite.")]
        private SpriteAtlas spriteAtlas;

        [SerializeField]
        [Tooltip("Name of the sprite to load from the Sprite Atlas during build.")]
        private string spriteNameInAtlas;
        
        [Tooltip("Cached reference to the Image component on this GameObject.")]
        private Image imageComponent;

        private void Awake()
        {
        }
    }
}
