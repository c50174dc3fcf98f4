// Stand-in for UnityEngine.CanvasRenderer: plain values.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public bool cull { get; set; }
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        /// <summary>
        /// Empty here; Unity drops the renderer's geometry.
        /// </summary>
        public void Clear() { }
    }
}
