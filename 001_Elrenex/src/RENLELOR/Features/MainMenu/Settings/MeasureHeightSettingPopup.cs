/*
 * Estimates the user's height from a head-position input action. OnEnable starts three things:
 * sampling of the head's Y every sampleRate seconds, a countdown that ends the run after duration
 * plus one second, and a separate slider animation. On finish, the largest run of sorted samples
 * whose standard deviation stays below stableThreshold gives a mean, or the median as a fallback;
 * 0.12 is added and OnActionComplete fires before the popup hides. The isMeasuring flag guards
 * each step, so a run ends only once, whether by finishing, cancelling or closing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization;
using Elrenex.Service.Avatar;
using TORREBEX.UI.Management;
using TORREBEX.UI.Components;
using TMPro;
using System;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;


namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class MeasureHeightSettingPopup : Popup
    {
        [Header("UI Elements")] 
        [SerializeField] private Slider slider;
        [SerializeField] private Button btnCancel;
        [SerializeField] private TextMeshProUGUI txtLoadingProgress;
        
        [Header("Input Actions")]
        [SerializeField] private InputActionReference headPositionAction;
        
        [Header("Configurations")]
        [SerializeField] private float duration = 10f;              // Measurement Duration (seconds)
        [SerializeField] private float stableThreshold = 0.02f;     // Stable threshold (meters)
        [SerializeField] private int minStableSamples = 15;         // Minimum number of calm samples
        /// <summary>
        /// At the defaults, sampling covers the countdown and its one-second tail, about 11
        /// seconds, so roughly 110 calls; if fewer than 15 samples pass the height range, only the
        /// median fallback applies.
        /// </summary>
        [SerializeField] private float sampleRate = 0.1f;           // Sample position in seconds (every 0.1s)

        #region Events and Delegates
        public event Action<bool> OnActionCancel;
        public event Action<float> OnActionComplete;
        #endregion
        
        #region Private Variables
        private float startTime;
        private bool isMeasuring = false;
        private List<float> heightSamples = new List<float>();
        private Coroutine countdownCoroutine;
        /// <summary>
        /// Read fresh on every sample; only the Y component is used.
        /// </summary>
        private Vector3 CurrentHeadPos => headPositionAction.action.ReadValue<Vector3>();
        #endregion

        #region Unity Events
        /// <summary>
        /// Start runs once per component lifetime, while OnEnable adds OnClickCancel on every show.
        /// A click therefore runs both listeners: one stops sampling, the other notifies and hides.
        /// </summary>
        private void Start()
        {
            // Set up initial event handlers
            btnCancel.onClick.AddListener(CancelMeasurement);
        }
        
        private void OnEnable()
        {
            btnCancel.onClick.AddListener(OnClickCancel);
            btnCancel.interactable = true;
            
            StartMeasurement();
            // The slider coroutine isn't stored; it runs on its own timer, apart from the
            // countdown.
            StartCoroutine(SlideAutoRun(duration)); // Invoke slider coundown.
        }
        
        private void SampleHeight()
        {
            // InvokeRepeating keeps calling until CancelInvoke, so this guard drops any call that
            // arrives after the run has stopped.
            if (!isMeasuring) return;
            float y = CurrentHeadPos.y;
            // The range is inclusive, so 1.2 and 2.0 are kept and 1.19 is dropped.
            if (y >= 1.2f && y <= 2f)
                heightSamples.Add(y);
        }
        
        private void OnDisable()
        {
            // Auto-cancel if closed without completing
            if (isMeasuring)
            {
                // Closing mid-run stops sampling and clears the data without raising
                // OnActionCancel.
                CancelMeasurement();
            }
            
            // This drops every subscriber, so callers must subscribe again each time the popup is
            // shown; OnActionComplete is not cleared.
            OnActionCancel = null; // Unsubscribe from event when close popup.
            btnCancel.onClick.RemoveListener(OnClickCancel);

            if (countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);
        }
        #endregion
        
        #region Core Measurement Logic
        private void StartMeasurement()
        {
            // Prevents a second start from stacking another repeating sampler and countdown.
            if (isMeasuring) return;

            heightSamples.Clear();
            isMeasuring = true;

            // The method is found by name, so renaming SampleHeight silently stops sampling; the
            // first sample is taken immediately.
            InvokeRepeating("SampleHeight", 0f, sampleRate);
            countdownCoroutine = StartCoroutine(MeasurementCountdown());
        }
        
        private IEnumerator MeasurementCountdown()
        {
            float remaining = duration;

            // With a duration of 10 this loops about 100 times at 0.1 seconds each, then waits one
            // more second before finishing, so the run lasts at least 11 seconds.
            while (remaining > 0f)
            {
                if (!isMeasuring) yield break; // Stop if the measurement was stopped.
                
                yield return new WaitForSeconds(0.1f);
                remaining -= 0.1f;
            }
            
            yield return new WaitForSeconds(1f);
            FinishMeasurement();
        }
        
        private void CancelMeasurement()
        {
            if (!isMeasuring) return;
            
            Debug.Log("[Height] Đo chiều cao đã bị HỦY bởi người dùng.");
            
            isMeasuring = false;
            heightSamples.Clear(); // Clean up data.
            
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
                countdownCoroutine = null;
            }
                
            CancelInvoke("SampleHeight");
        }
        #endregion
        
        #region Result Calculation
        private void FinishMeasurement()
        {
            // Prevents a finish after a cancel, or a second finish.
            if (!isMeasuring) return;

            isMeasuring = false;
            CancelInvoke("SampleHeight");

            // No samples in range is treated like the cancel button: OnActionCancel(false) fires
            // and the popup hides.
            if (heightSamples.Count == 0)
            {
                OnClickCancel();
                return;
            }

            // A fixed 0.12 is added to the stable head height before it is reported.
            float finalHeight = CalculateStableHeight() + 0.12f;

            CompleteAndClose(finalHeight);
        }
        
        private float CalculateStableHeight()
        {
            // Returns 0 with no samples.
            if (heightSamples.Count == 0) return 0f;

            // Sorting samples
            var sorted = new List<float>(heightSamples);
            // Sorting puts close values next to each other, so every candidate set is a contiguous
            // window defined by a start and a length.
            sorted.Sort();

            float bestMean = 0f;
            int bestCount = 0;

            // Maximize the subset with SD < stableThreshold.
            for (int i = 0; i <= sorted.Count - minStableSamples; i++)
            {
                for (int count = minStableSamples; i + count <= sorted.Count; count++)
                {
                    // Take count values starting at sorted[i]
                    var subset = sorted.GetRange(i, count);

                    // Calculate the mean and Standard Deviation (SD)
                    float mean = 0f;
                    foreach (var s in subset) mean += s;
                    mean /= count;

                    float sumSqDiff = 0f;
                    foreach (var s in subset) sumSqDiff += (s - mean) * (s - mean);
                    // Population standard deviation, dividing by count rather than count minus
                    // one.
                    float sd = Mathf.Sqrt(sumSqDiff / count);

                    // Keep the largest window that stays stable.
                    if (sd < stableThreshold && subset.Count > bestCount)
                    {
                        // Only a strictly larger window replaces the best one, so among equally
                        // long stable windows the lowest one wins.
                        bestCount = subset.Count;
                        bestMean = mean;
                    }
                }
            }

            // Fallback: use median when no stable subset was found.
            if (bestCount <= 0)
                return sorted[sorted.Count / 2];

            // Reached only when some window passed. Otherwise the median above is returned, which
            // for an even count is the upper middle value, e.g. index 2 of 4 samples.
            return bestMean;
        }
        
        /// <summary>
        /// Exceptions from hiding are swallowed, since async void has no caller to report to.
        /// </summary>
        private async void OnClickCancel()
        {
            try
            {
                OnActionCancel?.Invoke(false);
                await _popupManager.Hide<MeasureHeightSettingPopup>();
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// isMeasuring is already false here, so a later OnDisable does not run a cancel.
        /// </summary>
        private async void CompleteAndClose(float height = 0f)
        {
            try
            {
                OnActionComplete?.Invoke(height);
                await _popupManager.Hide<MeasureHeightSettingPopup>();
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Driven by frame time, independent of the countdown. After dur it locks the cancel
        /// button, so the button stays disabled during the countdown's final second until the
        /// result arrives.
        /// </summary>
        IEnumerator SlideAutoRun(float dur)
        {
            txtLoadingProgress.text = "Measuring";
            float timer = 0f;
            // The slider is reset at every show, because OnEnable restarts this coroutine.
            slider.value = slider.minValue;

            while (timer < dur)
            {
                timer += Time.deltaTime;
                float t = Mathf.Clamp01(timer / dur);
                slider.value = Mathf.Lerp(slider.minValue, slider.maxValue, t);
                yield return null;
            }

            slider.value = slider.maxValue;
            
            btnCancel.interactable = false;
            yield return new WaitForSeconds(0.5f);
            
            txtLoadingProgress.text = "Measure Complete";
        }
        #endregion
    }
}
