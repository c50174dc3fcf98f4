/*
 * Loading popup that waits one second after each enable before playing its AnimatedImage.
 * Disabling during the wait cancels it, and disabling also stops the animation.
 */
using LottiePlugin.UI;
using TORREBEX.UI.Components;
using UnityEngine;

namespace RENLELOR.Features.Popups
{
    public class LoadingPopup : Popup
    {
        [SerializeField] private AnimatedImage _animatedImage; // Reference to the AnimatedImage component
        
        /// <summary>
        /// Non-null only while the delay is pending; it is cleared when the wait finishes or is
        /// stopped.
        /// </summary>
        private Coroutine _playAnimationCoroutine; // Store the coroutine reference
        private void OnEnable()
        {
            if (_playAnimationCoroutine != null)
            {
                StopCoroutine(_playAnimationCoroutine);
            }
            // WaitForSeconds uses scaled time, so a Time.timeScale of 0 holds the animation back
            // until time resumes.
            _playAnimationCoroutine = StartCoroutine(WaitAndPlayAnimation(1f));
        }

        private void OnDisable()
        {
            if (_playAnimationCoroutine != null)
            {
                StopCoroutine(_playAnimationCoroutine);
                _playAnimationCoroutine = null;
            }

            if (_animatedImage != null)
            {
                _animatedImage.Stop();
            }
        }
        
        private System.Collections.IEnumerator WaitAndPlayAnimation(float delay)
        {
            // Wait for the specified delay
            yield return new WaitForSeconds(delay);

            // Play the animation
            if (_animatedImage != null)
            {
                _animatedImage.Play();
            }
            
            // Clearing the field here means a later enable or disable does not try to stop a wait
            // that has already ended.
            _playAnimationCoroutine = null;
        }
    }
}
