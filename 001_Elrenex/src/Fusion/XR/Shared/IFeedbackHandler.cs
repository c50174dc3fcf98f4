using Elrenex.Shared.Network.Player;
using Fusion.XR.Shared.Rig;

namespace Fusion.XR.Shared {

    /// <summary>
    /// An interface defining methods to play and stop both audio and haptic feedbacks 
    /// </summary>
    public interface IFeedbackHandler : IHapticFeedbackHandler, IAudioFeedbackHandler 
    {

	    /// <summary>
	    /// Play audio and haptic feedback with the specified parameters.
	    /// </summary>
	    /// <param name="audioType">The type of audio feedback. Pass `null` to play the default value.</param>
	    /// <param name="hapticAmplitude">The amplitude of haptic feedback. Use -1 for the default value.</param>
	    /// <param name="hapticDuration">The duration of haptic feedback. Use -1 for the default value.</param>
	    /// <param name="hardwareHand">The hardware hand associated with the feedback.</param>
	    /// <param name="feedbackMode">The mode of feedback, either Audio, Haptic, or both.</param>
	    void PlayAudioAndHapticFeeback(string audioType = null, float hapticAmplitude = -1, float hapticDuration = -1, HardwareHand hardwareHand = null, FeedbackMode feedbackMode = FeedbackMode.AudioAndHaptic, bool audioOverwrite = true);
	    
	    /// <summary>
	    /// Stop audio and haptic feeback for the given <see cref="XRRig.HardwareHand"/>
	    /// </summary>
	    /// <param name="hardwareHand"></param>
	    void StopAudioAndHapticFeeback(HardwareHand hardwareHand=null);
    }

    /// <summary>
    /// Specify the feedback mode. Due to user setting or hardware limitations
    /// </summary>
    [System.Flags]
    public enum FeedbackMode
    {
        /// <summary>
        /// Bit flags with None as 0: test a mode with (mode &amp; Haptic) != 0, since HasFlag(None)
        /// is always true.
        /// </summary>
        None    = 0,
        Audio   = 1,
        Haptic  = 2,
        /// <summary>
        /// AudioAndHaptic is 1 | 2 = 3, so it holds both bits, and it is the default mode for
        /// PlayAudioAndHapticFeeback.
        /// </summary>
        AudioAndHaptic = Audio | Haptic
    }
 
}
