// Stand-in for UnityEngine.FFTWindow: the window of a spectrum read.
namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }
}
