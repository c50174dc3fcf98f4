/*
 * Turns the audio spectrum into three band levels, low, middle and high, that other code reads
 * through GetValueSpectrum. While a source is set, each frame reads 1024 bins from channels 0 and
 * 1, averages the two channels, and then averages each band's bins. While the source plays, each
 * band is mapped to log10(average × 10^7); when it is not playing, all bands are set to 0.
 */
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;
namespace Elrenex.Features.Client.Managers
{
    public class SpectrumManager : MonoBehaviour
    {
        [SerializeField] public UnityEngine.AudioSource _audioSource;
        [SerializeField] private float[] _averages = new float[3];
        
        private bool _hasSpectrum = true;

        /// <summary>
        /// Band ranges are half-open: [0,12) gives 12 bins, [12,187) gives 175, and [187,1024)
        /// gives 837.
        /// </summary>
        private int[] _startIndex = new int[3] { 0, 12, 187 };
        
        private int[] _endIndex = new int[3] { 12, 187, 1024 };

        private float[] _samples = new float[1024];

        private float[] _samplesLeft = new float[1024];

        private float[] _samplesRight = new float[1024];

        private delegate void GetSpectrumDataDelegate(float[] samples, int channel, FFTWindow window);

        /// <summary>
        /// Assigned only in ProcessingSpectrumData, so SetAudioSource must run before any samples
        /// are read.
        /// </summary>
        private GetSpectrumDataDelegate GetSpectrumData;

        public void SetAudioSource(UnityEngine.AudioSource audioSource)
        {
            this._audioSource = audioSource;
            ProcessingSpectrumData();
        }

        private void ProcessingSpectrumData()
        {
            // With no source, the delegate reads the whole mix through AudioListener.
            GetSpectrumData = this._audioSource != null ? _audioSource.GetSpectrumData : UnityEngine.AudioListener.GetSpectrumData;
        }

        private void OnUpdateEvent()
        {
            if (_hasSpectrum)
            {
                GetSamples();
                //see the amplitude of sample currently playing
                for (int i = 0; i < 3; i++)
                {
                    GetAverage(i);
                }
                if (_audioSource.isPlaying)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Example: a band average of 1e-5 becomes 1e-5 × 1e7 = 100, and log10 of
                        // 100 is 2. An average of exactly 0 gives negative infinity.
                        _averages[j] = Mathf.Log10(_averages[j] * 10000000f);
                    }
                }
                else
                {
                    for (int k = 0; k < 3; k++)
                    {
                        _averages[k] = 0f;
                    }
                }
            }
        }

        private void GetSamples()
        {
            GetSpectrumData(_samplesLeft, 0, FFTWindow.BlackmanHarris);
            GetSpectrumData(_samplesRight, 1, FFTWindow.BlackmanHarris);
            for (int i = 0; i < 1024; i++)
            {
                _samples[i] = (_samplesLeft[i] + _samplesRight[i]) / 2f;
            }
            
        }

        private void GetAverage(int index)
        {
            _averages[index] = 0f;
            for (int i = _startIndex[index]; i < _endIndex[index]; i++)
            {
                _averages[index] += _samples[i];
            }
            // Divides by the bin count, for example 12 for the low band.
            _averages[index] /= _endIndex[index] - _startIndex[index];
        }


        public float GetValueSpectrum(ModeSpectrum modeSpectrum)
        {
            switch (modeSpectrum)
            {
                case ModeSpectrum.low: return _averages[0];
                case ModeSpectrum.middle: return _averages[1];
                case ModeSpectrum.high: return _averages[2];

                default: return 0;
            }
        }


        private void Update()
        {
            if(_audioSource != null)
            {
                OnUpdateEvent();
            }
        }
    }
}
