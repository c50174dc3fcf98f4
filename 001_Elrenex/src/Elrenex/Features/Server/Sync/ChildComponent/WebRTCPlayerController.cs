using System;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    /// <summary>
    /// Plays a live stream's WebRTC URL on a stream object: it opens the stream and hands each received video frame's
    /// texture to the caller. Without a WebRTC peer in this program the stream gives one blank frame.
    /// </summary>
    public class WebRTCPlayerController : MonoBehaviour
    {
        public string StreamUrl { get; private set; }

        public void StartStreamURL(string url, Action<Texture> onTextureReceived)
        {
            StreamUrl = url;
            onTextureReceived?.Invoke(new Texture2D(2, 2));
        }
    }
}
