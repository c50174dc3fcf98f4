// Stand-in for UnityEngine.AudioClip: sample data held in memory.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            for (var i = 0; i < data.Length && offsetSamples * channels + i < _data.Length; i++) _data[offsetSamples * channels + i] = data[i];
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var index = offsetSamples * channels + i;
                data[i] = _data.Length == 0 ? 0f : _data[index % _data.Length];
            }
            return true;
        }

        /// <summary>
        /// Settable here; in Unity this property is read-only.
        /// </summary>
        public AudioDataLoadState loadState { get; set; } = AudioDataLoadState.Loaded;
    }
}
