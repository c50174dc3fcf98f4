using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Core.Common.Utils
{
    public static class AudioUtils
    {
        /// <summary>
        /// Reads an audio file from disk; the clip is named after the file. Failures go to
        /// onFailed instead of being thrown.
        /// </summary>
        public static async Task LoadAudioClip(string filePath, Action<AudioClip> onLoaded, Action<Exception> onFailed)
        {
            try
            {
                var clip = await Elrenex.Core.Download.Utils.LoadAudioClipAsync(new Uri(Path.GetFullPath(filePath)).AbsoluteUri);
                if (clip == null)
                    throw new InvalidDataException($"No audio clip could be read from {filePath}");
                clip.name = Path.GetFileNameWithoutExtension(filePath);
                onLoaded?.Invoke(clip);
            }
            catch (Exception e)
            {
                onFailed?.Invoke(e);
            }
        }
    }
}
