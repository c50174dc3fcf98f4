// Stand-in for UnityEngine.GradientAlphaKey.
namespace UnityEngine
{
    [System.Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
}
