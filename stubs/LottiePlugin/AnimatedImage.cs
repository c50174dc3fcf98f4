// Stand-in for LottiePlugin's AnimatedImage: a UI animation that only records whether it plays.
using UnityEngine;

namespace LottiePlugin.UI
{
    public class AnimatedImage : MonoBehaviour
    {
        public bool IsPlaying { get; private set; }
        public void Play() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
    }
}
