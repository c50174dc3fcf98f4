namespace Fusion.XR.Shared
{
    /// <summary>
    /// This interface defines a contract for audio feedback handling.
    /// It requires the implementation of functions to play, pause, stop, and check the status of audio feedback.
    /// </summary>
    public interface IAudioFeedbackHandler
    {
        /// <summary>
        /// audioType is optional and defaults to null, like the audio parameter of the combined
        /// handler.
        /// </summary>
        void PlayAudioFeeback(string audioType = null);
        void PauseAudioFeeback();
        void StopAudioFeeback();
        bool IsAudioFeedbackIsPlaying();
    }
}
