using Elrenex.Shared.Network.Player;
using Fusion.XR.Shared.Rig;

namespace Fusion.XR.Shared
{
    public interface IHapticFeedbackHandler {
        /// <summary>
        /// Sentinel for "use the implementer's default". It equals the -1 defaults of amplitude and
        /// duration, so pass this rather than a literal.
        /// </summary>
        public const float USE_DEFAULT_VALUES = -1.0f;
        /// <summary>
		/// Play haptic feedback on the specified amplitude and duration for the specified HardwareHand
		/// </summary>
		/// <param name="hapticAmplitude">Amplitude between 0 and 1  (-1 for a default value)</param>
		/// <param name="hardwareHand">XRRig.HardwareHand (Left or right hand)</param>
		/// <param name="hapticDuration">Duration in seconds  (-1 for a default value)</param>
		void PlayHapticFeedback(float hapticAmplitude = -1.0f, HardwareHand hardwareHand=null, float hapticDuration = -1.0f );

        /// <summary>
		/// Stop haptic feedback for the given <see cref="XRRig.HardwareHand"/>
		/// </summary>
		/// <param name="hardwareHand"></param>
		void StopHapticFeedback(HardwareHand hardwareHand = null);
    }
 
}
