// Stand-in for Unity's DownloadHandlerAudioClip: keeps the sound bytes; the clip is a plain object.
using System;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string _url;
        private AudioClip _audioClip;

        public DownloadHandlerAudioClip(string url, AudioType audioType) { _url = url; }

        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) { _url = uri?.ToString(); }

        public bool streamAudio { get; set; }

        public AudioClip audioClip => _audioClip ??= new AudioClip();

        public static AudioClip GetContent(UnityWebRequest www) => (www?.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }
}
