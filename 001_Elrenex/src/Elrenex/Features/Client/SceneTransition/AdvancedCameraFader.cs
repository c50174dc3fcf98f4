/*
 * Fades the view to dark and back by animating the alpha of a material colour on the inherited
 * target renderer. At the same time it animates the post-exposure and saturation of a URP Color
 * Adjustments override. Static connection and loading events, subscribed in OnEnable, choose
 * between a full blink (darken, run a callback, hold, brighten), a plain fade in and a plain fade
 * out. Every request passes through StartFade or StartBlink, which activate this GameObject and
 * stop any running routine, so only one routine drives the shared fade state at a time. FadeCamera
 * does the per-frame interpolation for all of them, and SetFadeLevel writes the values and shows
 * or hides the target.
 */
using System;
using System.Collections;
using Elrenex.Core.GameState;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.Checker;
using Elrenex.Features.Client.Runner;
using Fusion.XR.Shared.Locomotion;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using VContainer;

namespace Elrenex.Features.Client.SceneTransition
{
    public class AdvancedCameraFader : Fader
    {
        [SerializeField] private Volume volume;
        /// <summary>
        /// Stays null when the profile has no Color Adjustments override; SetFadeLevel then
        /// animates only the material alpha.
        /// </summary>
        private ColorAdjustments colorAdjustments;

        private const float POST_EXPOSURE_DEFAULT = 0f;
        private const float SATURATION_DEFAULT = 0f;

        /// <summary>
        /// The single running fade or blink. It is set when one starts and cleared when it
        /// finishes, so a non-null value means a routine is in flight that the next request will
        /// stop.
        /// </summary>
        private Coroutine _currentFadeRoutine;

        private void Awake()
        {
            // Both overrides are switched on so the volume applies the written values, and reset
            // to neutral so the scene starts undarkened.
            if (volume.profile.TryGet(out colorAdjustments))
            {
                colorAdjustments.postExposure.overrideState = true;
                colorAdjustments.saturation.overrideState = true;

                colorAdjustments.postExposure.value = POST_EXPOSURE_DEFAULT;
                colorAdjustments.saturation.value = SATURATION_DEFAULT;
            }
        }

        /// <summary>
        /// Run from the component's context menu in the editor; it uses the default duration.
        /// </summary>
        [ContextMenu("StartFadeInTest")]
        public void StartFadeInTest()
        {
            StartFade(true);
        }

        [ContextMenu("StartFadeOutTest")]
        public void StartFadeOutTest()
        {
            StartFade(false);
        }

        /// <summary>
        /// A duration of -1 means "use the default", which FadeInCamera and FadeOutCamera resolve
        /// from the inherited blink durations.
        /// </summary>
        private void StartFade(bool fadeIn, float duration = -1, Action onComplete = null)
        {
            SceneTransitionFlowLogger.Log(
                "Fade",
                fadeIn ? "FadeInStart" : "FadeOutStart",
                $"duration={(Mathf.Approximately(duration, -1) ? "default" : duration.ToString("0.###"))} hasCurrentRoutine={_currentFadeRoutine != null}",
                this);
            // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
            // before StartCoroutine.
            gameObject.SetActive(true);

            if (_currentFadeRoutine != null)
            {
                SceneTransitionFlowLogger.Log("Fade", "ExistingFadeRoutineStopped", "next=" + (fadeIn ? "FadeIn" : "FadeOut"), this);
                // A stopped routine never reaches its onComplete, so a caller's callback is
                // dropped when a later fade or blink replaces it.
                StopCoroutine(_currentFadeRoutine);
            }

            _currentFadeRoutine = StartCoroutine(FadeRoutine(fadeIn, duration, onComplete));
        }

        private IEnumerator FadeRoutine(bool fadeIn, float duration, Action onComplete)
        {
            if (fadeIn)
                yield return FadeInCamera(duration);
            else
                yield return FadeOutCamera(duration);

            // The callback runs before the field is cleared and before the completion log.
            onComplete?.Invoke();
            _currentFadeRoutine = null;
            SceneTransitionFlowLogger.Log("Fade", fadeIn ? "FadeInComplete" : "FadeOutComplete", null, this);
        }

        private IEnumerator FadeCamera(float duration,
            float sourceAlpha, float targetAlpha,
            float sourceExposure, float targetExposure,
            float sourceSaturation, float targetSaturation)
        {
            // Real time is used, so the fade keeps its pace when Time.timeScale is changed or is
            // zero.
            var startTime = Time.realtimeSinceStartup;
            var endTime = startTime + duration;

            // Writing the start values first avoids a one-frame jump when the previous state
            // differs from the source values.
            SetFadeLevel(sourceAlpha, sourceExposure, sourceSaturation);

            while (Time.realtimeSinceStartup < endTime)
            {
                // Progress from 0 to 1 is eased with SmoothStep. With duration 1 at 0.5 s it gives
                // 0.5, so a fade out writes alpha 0.5, exposure -5 and saturation -50; at 0.25 s
                // smoothstep gives 0.15625.
                var elapsed =
                    Mathf.Clamp01((Time.realtimeSinceStartup - startTime) / duration);

                elapsed = Mathf.SmoothStep(0, 1, elapsed);

                var a = Mathf.Lerp(sourceAlpha, targetAlpha, elapsed);
                var e = Mathf.Lerp(sourceExposure, targetExposure, elapsed);
                var s = Mathf.Lerp(sourceSaturation, targetSaturation, elapsed);

                SetFadeLevel(a, e, s);
                yield return null;
            }

            // The loop can exit just short of 1, and with a zero duration it never runs, so the
            // target values are written explicitly at the end.
            SetFadeLevel(targetAlpha, targetExposure, targetSaturation);
        }

        private IEnumerator FadeOutCamera(float duration = -1)
        {
            // Fade out (to dark) takes its default from blinkDurationIn, and fade in takes its
            // default from blinkDurationOut.
            if (Mathf.Approximately(duration, -1))
                duration = blinkDurationIn;

            // Darkens the view: alpha goes from 0 to 1, exposure from 0 to -10 and saturation from
            // 0 to -100.
            return FadeCamera(duration,
                0, 1,
                POST_EXPOSURE_DEFAULT, -10,
                SATURATION_DEFAULT, -100);
        }

        private IEnumerator FadeInCamera(float duration = -1)
        {
            if (Mathf.Approximately(duration, -1))
                duration = blinkDurationOut;

            // The reverse of FadeOutCamera, ending at alpha 0, which makes SetFadeLevel hide the
            // target.
            return FadeCamera(duration,
                1, 0,
                -10, POST_EXPOSURE_DEFAULT,
                -100, SATURATION_DEFAULT);
        }

        private void SetFadeLevel(float alpha, float exposure, float saturation)
        {
            // Without a target nothing is written, including the volume values.
            if (target)
            {
                if (colorAdjustments != null)
                {
                    colorAdjustments.postExposure.value = exposure;
                    // The saturation argument is tripled before it is written, so -50 midway
                    // through a fade becomes -150.
                    colorAdjustments.saturation.value = saturation * 3f;
                }

                if (target.material.HasProperty(colorNameMaterialProperty))
                {
                    var color = target.material.GetColor(colorNameMaterialProperty);
                    color.a = alpha;
                    target.material.SetColor(colorNameMaterialProperty, color);
                }

                // At alpha 0 or below the target object is deactivated, so a clear view draws
                // nothing; any positive alpha reactivates it below.
                if (alpha <= 0)
                {
                    target.gameObject.SetActive(false);
                    return;
                }

                // Ensure renderer is active once we need to show it.
                if (!target.gameObject.activeSelf)
                    target.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Each static subscription here is removed in OnDisable, so a disabled or destroyed fader
        /// is not called.
        /// </summary>
        private void OnEnable()
        {
            ClientRunner.OnServerChanged += OnServerChanged;
            UserHomeLoader.OnJoinUserHome += OnJoinedUserHome;
            ProcessingManagerForComponent.OnAllComponentSetupDone += OnAllComponentSetupDone;

            NetworkConnectivityChecker.OnEscalateState += OnFailedToConnectFusion;
        }

        /// <summary>
        /// When the connectivity checker escalates to leaving the world (redirect to sign-in or
        /// back to the user home), the view is brought back to clear.
        /// </summary>
        private void OnFailedToConnectFusion(NetworkConnectivityChecker.EscalationState state)
        {
            // Other escalation states are ignored.
            if (state == NetworkConnectivityChecker.EscalationState.FinalRedirect_80s ||
                state == NetworkConnectivityChecker.EscalationState.FailedToReconnectBackToUserHome)
            {
                StartFade(true);
            }
        }

        private void OnDisable()
        {
            ClientRunner.OnServerChanged -= OnServerChanged;
            UserHomeLoader.OnJoinUserHome -= OnJoinedUserHome;
            ProcessingManagerForComponent.OnAllComponentSetupDone -= OnAllComponentSetupDone;

            NetworkConnectivityChecker.OnEscalateState -= OnFailedToConnectFusion;
        }

        /// <summary>
        /// Public entry for a blink; onFadedOut runs once the view is fully dark and before it
        /// clears again.
        /// </summary>
        public void StartBlink(Action onFadedOut = null)
        {
            SceneTransitionFlowLogger.Log("Fade", "BlinkStart", $"hasCallback={onFadedOut != null} hasCurrentRoutine={_currentFadeRoutine != null}", this);
            gameObject.SetActive(true);
            if (_currentFadeRoutine != null)
            {
                SceneTransitionFlowLogger.Log("Fade", "ExistingFadeRoutineStopped", "next=Blink", this);
                StopCoroutine(_currentFadeRoutine);
            }
            _currentFadeRoutine = StartCoroutine(BlinkRoutine(onFadedOut));
        }

        private IEnumerator BlinkRoutine(Action onFadedOut)
        {
            SceneTransitionFlowLogger.Log("Fade", "BlinkRoutineStart", null, this);
            // Both halves of a blink use a fixed 1 second, not the inherited blink durations.
            var transitionDuration = 1f;
            
            // Alpha stays 0 when there is no target or the material lacks the colour property,
            // which leads to a full darkening.
            var currentAlpha = 0f;
            if (target != null && target.material != null && target.material.HasProperty(colorNameMaterialProperty))
            {
                currentAlpha = target.material.GetColor(colorNameMaterialProperty).a;
            }

            // Fade out only if not already fully dark
            if (currentAlpha < 0.98f)
            {
                // Exposure and saturation start at the levels matching the current alpha, so a
                // blink that interrupts a fade continues from where it was. For example, alpha 0.4
                // gives -4 and -40, which move to -10 and -100 over 1 second.
                var spentFactor = Mathf.Lerp(0, -10, currentAlpha);
                var spentFactorSat = Mathf.Lerp(0, -100, currentAlpha);

                yield return FadeCamera(transitionDuration,
                    currentAlpha, 1,
                    spentFactor, -10,
                    spentFactorSat, -100);
            }

            SceneTransitionFlowLogger.Log("Fade", "BlinkFullyDarkCallback", $"hasCallback={onFadedOut != null}", this);
            onFadedOut?.Invoke();

            // The hold while dark is 0.5 s unless blinkDurationSpentIn exceeds 0.1. WaitForSeconds
            // uses scaled time, unlike the fades.
            var waitedForOut = 0.5f;
            if (blinkDurationSpentIn > 0.1f)
                waitedForOut = blinkDurationSpentIn;
            yield return new WaitForSeconds(waitedForOut);

            yield return FadeInCamera(transitionDuration);
            // Cleared only after the fade in, so the blink counts as in flight during the hold as
            // well.
            _currentFadeRoutine = null;
            SceneTransitionFlowLogger.Log("Fade", "BlinkCompleteFadeInDone", null, this);
        }

        private void OnJoinedUserHome()
        {
            SceneTransitionFlowLogger.Log("Fade", "OnJoinedUserHomeBlink", null, this);
            LogHelper.LogWarning("[AdvancedCameraFader] JoiningUserHome - Blinking");
            StartBlink();
        }

        private void OnAllComponentSetupDone()
        {
            SceneTransitionFlowLogger.Log("Fade", "OnAllComponentSetupDoneBlink", null, this);
            StartBlink(); // to cut the black screen
        }

        private void OnServerChanged(bool isDone)
        {
            SceneTransitionFlowLogger.Log("Fade", "OnServerChangedReceived", $"isDone={isDone}", this);
            // A completed server change blinks to cover the switch. A disconnect darkens the view
            // over 0.8 s, and it stays dark until a later fade in or blink.
            if (isDone)
            {
                SceneTransitionFlowLogger.Log("Fade", "ConnectedBlink", null, this);
                LogHelper.LogWarning("[AdvancedCameraFader] Connected - Blinking");
                StartBlink();
            }
            else
            {
                SceneTransitionFlowLogger.Log("Fade", "DisconnectedFadeOut", null, this);
                LogHelper.LogWarning("[AdvancedCameraFader] Server Disconnected - Fading Out");
                StartFade(false, 0.8f);
            }
        }
    }
}
