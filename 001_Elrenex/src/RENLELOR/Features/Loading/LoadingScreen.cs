/*
 * A loading screen that starts its animation at the end of the frame it is enabled in, and hides
 * itself if it is still showing after 15 seconds.
 */
using Cysharp.Threading.Tasks;
using LottiePlugin.UI;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityWeld.Binding;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Screen = TORREBEX.UI.Components.Screen;

namespace RENLELOR.Features.Loading
{
    public class LoadingScreen : Screen
    {
        [SerializeField] private AnimatedImage _animatedImage;
        /// <summary>
        /// Kept so OnDisable can stop the timeout; it is set back to null when the timeout finishes
        /// on its own.
        /// </summary>
        private Coroutine _timeoutCoroutine;

        private void OnEnable()
        {
            StartCoroutine(WaitInstanceMainCamera());
            _timeoutCoroutine = StartCoroutine(TimeoutToHide());
        }

        private void OnDisable()
        {
            if (_timeoutCoroutine != null)
            {
                // Stopping the timer here means a screen that is enabled again gets a fresh
                // 15-second timer, and the old one cannot fire early.
                StopCoroutine(_timeoutCoroutine);
                _timeoutCoroutine = null;
            }
        }

        private System.Collections.IEnumerator WaitInstanceMainCamera()
        {
            yield return new WaitForEndOfFrame();
            if (_animatedImage != null)
            {
                _animatedImage.Play();
            }
        }

        private System.Collections.IEnumerator TimeoutToHide()
        {
            yield return new WaitForSeconds(15f);
            // Skips the hide when the screen is already inactive or already hiding; HideAsync is
            // not awaited.
            if (CurrentState != UIState.Inactive && CurrentState != UIState.Hiding)
            {
                HideAsync();
            }
            _timeoutCoroutine = null;
        }

        private void Awake()
        {
            Canvas canvas = gameObject.GetComponent<Canvas>();
            // FindObjectOfType returns null when no HardwareComponentReferences exists, and Awake
            // then throws.
            canvas.worldCamera =
                FindObjectOfType<HardwareComponentReferences>().MainCameraTransform.transform.GetChild(0)
                    .GetComponent<Camera>();
            // In Screen Space - Camera mode, this puts the canvas 0.5 units in front of that
            // camera.
            canvas.planeDistance = 0.5f;
        }
    }
}
