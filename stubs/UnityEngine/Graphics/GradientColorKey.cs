// Stand-in for UnityEngine.GradientColorKey.
namespace UnityEngine
{
    [System.Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
}
