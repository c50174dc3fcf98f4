// Stand-in for Unity UI's Image: holds its sprite and fill values.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
        /// <summary>
        /// Does nothing here, unlike Unity, which resizes the rect to the sprite's native size.
        /// </summary>
        public void SetNativeSize() { }
    }
}
