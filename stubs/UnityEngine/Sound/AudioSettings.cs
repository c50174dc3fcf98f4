// Stand-in for UnityEngine.AudioSettings: the output format as values.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
        /// <summary>
        /// Real time since start; Unity counts audio samples processed.
        /// </summary>
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers) { bufferLength = 1024; numBuffers = 4; }
    }
}
