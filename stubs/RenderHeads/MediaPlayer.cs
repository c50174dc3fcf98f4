// Stand-in for RenderHeads AVPro Video's MediaPlayer (with the project's load-failure event): remembers the opened media; nothing is decoded.
using System;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class MediaPlayer : MonoBehaviour
    {
        public event Action<bool> OnActionShowErrorLoadFail;

        public MediaPath MediaPath { get; private set; }
        public bool IsPlaying { get; private set; }

        public bool OpenMedia(MediaPath path, bool autoPlay = true)
        {
            MediaPath = path;
            bool failed = path == null || string.IsNullOrEmpty(path.Path);
            IsPlaying = autoPlay && !failed;
            OnActionShowErrorLoadFail?.Invoke(failed);
            return !failed;
        }

        public void Stop() => IsPlaying = false;
    }
}
