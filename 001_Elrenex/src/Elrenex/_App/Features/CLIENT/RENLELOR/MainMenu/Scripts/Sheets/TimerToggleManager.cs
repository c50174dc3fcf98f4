/*
 * Drives a toggle, a duration dropdown and a countdown label. While the toggle is on, the dropdown
 * and countdown are hidden. While it is off, the dropdown picks a duration, and when that time
 * runs out the toggle switches itself back on. The countdown's end is kept as UTC ticks, so
 * LoadState can restore a running countdown or, if it has already expired, turn the toggle back
 * on. Every change is reported through the OnSave delegate as a TimerStateData snapshot from
 * GetState. Awake fills the dropdown and attaches the listeners that the assignments in LoadState
 * rely on.
 */
using System;
using System.Collections.Generic;
using RENLELOR.Features.MainMenu.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Sheets
{
    /// <summary>
    /// Pairs a notification type with the timer manager for it; marked Serializable so Unity can
    /// store lists of these pairs.
    /// </summary>
    [Serializable]
    public class TimerToggleListItem
    {
        public NotificationMenuItem.NotificationType Type;
        public TimerToggleManager TimerToggleManager;
    }

    [Serializable]
    public class TimerToggleManager : MonoBehaviour
    {
        [SerializeField] private Toggle toggle;
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private TextMeshProUGUI countdownText;

        /// <summary>
        /// Seconds left in the countdown; only used to format the label.
        /// </summary>
        private float remainingTime = 0f;
        private bool isCountingDown = false;
        /// <summary>
        /// Countdown end in local time, compared against DateTime.Now by Update.
        /// </summary>
        private DateTime endTime;
        /// <summary>
        /// The same end as UTC ticks; this is the value persisted through GetState, and 0 means no
        /// countdown.
        /// </summary>
        private long endTimeTicks;

        public Action<TimerStateData> OnSave;
        
        /// <summary>
        /// The order must match GetTimeFromOption: index 0 means no timed duration, and index 7 is
        /// the 2-minute entry.
        /// </summary>
        List<string> options = new List<string>()
        {
            "Until turn on",
            "30 minutes",
            "1 hour",
            "2 hours",
            "4 hours",
            "8 hours",
            "24 hours",
            "2 minutes"
        };

        public void Awake()
        {
            // Set up the dropdown options
            dropdown.ClearOptions();
            dropdown.AddOptions(options);

            // Add event listeners
            toggle.onValueChanged.AddListener(OnToggleChanged);
            dropdown.onValueChanged.AddListener(OnDropdownChanged);
        }

        /// <summary>
        /// Only delegates to LoadState, so the callback passed here is added to OnSave the same
        /// way.
        /// </summary>
        public void Initialize(bool isOn, int dropdownValue, string endTimeTicks, Action<TimerStateData> onSave)
        {
            LoadState(isOn, dropdownValue, endTimeTicks, onSave);
        }


        public void LoadState(bool isOn , int dropdownValue, string endTimeTicks, Action<TimerStateData> onSave = null)
        {
            // A failed parse leaves the out value at 0, so an empty or bad string yields
            // endTimeTicks 0; the next line re-checks so the restore below only runs for real
            // ticks.
            long.TryParse(endTimeTicks, out long endTimeTicksValue);
            bool hasEndTimeTicks = !string.IsNullOrEmpty(endTimeTicks) && long.TryParse(endTimeTicks, out endTimeTicksValue);
            if (onSave != null)
            {
                // Each call with a non-null callback adds another subscriber, so repeated loads
                // with callbacks make OnSave fire once per registration.
                OnSave += onSave;
            }
            // Assigning toggle.isOn and dropdown.value can raise the listeners attached in Awake,
            // so OnToggleChanged or OnDropdownChanged may run and call OnSave before the restore
            // below overwrites their timing state.
            toggle.isOn = isOn;
            dropdown.value = dropdownValue;
            this.endTimeTicks = endTimeTicksValue;
            // Check if the saved end time is still valid
            if (!isOn && dropdownValue > 0 && hasEndTimeTicks)
            {
                // Ticks are stored as UTC and converted to local time so they compare correctly
                // with DateTime.Now.
                DateTime savedEndTime = new DateTime(endTimeTicksValue, DateTimeKind.Utc).ToLocalTime();
                DateTime currentTime = DateTime.Now;
                
                if (savedEndTime > currentTime)
                {
                    // Restore the countdown
                    endTime = savedEndTime;
                    // Example: an end 90 minutes ahead gives 5400 seconds, shown as "1h 30m".
                    remainingTime = (float)(savedEndTime - currentTime).TotalSeconds;
                    isCountingDown = true;
                    UpdateCountdownText();
                    
                    // Make sure UI is updated
                    dropdown.gameObject.SetActive(true);
                    countdownText.gameObject.SetActive(true);
                    OnSave?.Invoke(GetState());
                }
                else
                {
                    // Time has already passed, reset to "Until turn on" state
                    toggle.isOn = true;
                    this.endTimeTicks = 0;
                    OnSave?.Invoke(GetState());
                }
            }
            else
            {
                // Trigger the standard toggle behavior
                OnToggleChanged(toggle.isOn);
            }
        }

        /// <summary>
        /// Both branches reset the dropdown to index 0 first. When turning off, the explicit
        /// OnDropdownChanged(0) call then clears the countdown, so an off toggle starts in the
        /// "Until turn on" state until a duration is picked.
        /// </summary>
        private void OnToggleChanged(bool isOn)
        {
            // Hide or show components based on the toggle state
            dropdown.value = 0;
            if (isOn)
            {
                // Hide the dropdown option
                dropdown.gameObject.SetActive(false);
                
                // Hide the countdown
                countdownText.gameObject.SetActive(false);
                
                isCountingDown = false;
                endTimeTicks = 0;
            }
            else
            {
                // Show the dropdown option
                dropdown.gameObject.SetActive(true);
                
                // Show and update the countdown if needed
                countdownText.gameObject.SetActive(true);
                OnDropdownChanged(dropdown.value);
            }

            // A single toggle change can reach OnSave more than once, since OnDropdownChanged also
            // saves when the toggle is off.
            OnSave?.Invoke(GetState());
        }

        private void OnDropdownChanged(int value)
        {
            // If the toggle is set to off, update the countdown
            if (!toggle.isOn)
            {
                if (value == 0)
                {
                    // If the value is "Until turn on", reset the countdown
                    isCountingDown = false;
                    countdownText.text = "";
                    endTimeTicks = 0;
                }
                else
                {
                    // Set the time based on the selected value
                    remainingTime = GetTimeFromOption(value);
                    DateTime now = DateTime.Now;
                    endTime = now.AddSeconds(remainingTime);
                    endTimeTicks = endTime.ToUniversalTime().Ticks;
                    isCountingDown = true;
                    UpdateCountdownText();
                }
                
                OnSave?.Invoke(GetState());
            }
        }

        /// <summary>
        /// The remaining time is recomputed from the clock each frame rather than decremented, so
        /// the label follows the real end time.
        /// </summary>
        private void Update()
        {
            if (isCountingDown)
            {
                DateTime currentTime = DateTime.Now;
                if (endTime > currentTime)
                {
                    remainingTime = (float)(endTime - currentTime).TotalSeconds;
                    UpdateCountdownText();
                }
                else
                {
                    // Switch the toggle back on when the countdown finishes
                    isCountingDown = false;
                    // The toggle was off during the countdown, so this raises OnToggleChanged,
                    // which hides the countdown and saves the "on" state.
                    toggle.isOn = true; 
                }
            }
        }

        private float GetTimeFromOption(int index)
        {
            // Calculate the time based on the selected option
            switch (index)
            {
                case 1: return 30f * 60f;   // 30 minutes
                case 2: return 60f * 60f;   // 1 hour
                case 3: return 2 * 60f * 60f; // 2 hours
                case 4: return 4 * 60f * 60f; // 4 hours
                case 5: return 8 * 60f * 60f; // 8 hours
                case 6: return 24 * 60f * 60f; // 24 hours
                case 7: return 2 * 60f; // 2 minutes
                // Index 0 and any out-of-range index yield 0 seconds.
                default: return 0f;
            }
        }

        // Update the countdown text
        private void UpdateCountdownText()
        {
            // Minutes are truncated. Example: 5400 s gives "1h 30m", 90 s gives "1m", and anything
            // under a minute shows "0m".
            TimeSpan timeSpan = TimeSpan.FromSeconds(remainingTime);
            if (timeSpan.TotalHours >= 1)
            {
                countdownText.text = $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
            }
            else
            {
                countdownText.text = $"{timeSpan.Minutes}m";
            }
        }

        // Get and save the current state
        public TimerStateData GetState()
        {
            // The snapshot passed to OnSave; it reads the live controls, so it reflects any
            // listener side effects that have already run.
            return new TimerStateData
            {
                isOn = toggle.isOn,
                dropdownValue = dropdown.value,
                endTimeTicks = endTimeTicks
            };
        }

        public void OnDestroy()
        {
            // Drops every subscriber so callbacks are not kept alive after the component is
            // destroyed.
            OnSave = null;
        }
    }

    [Serializable]
    public class TimerStateData
    {
        /// <summary>
        /// The defaults describe the "on" state with no duration and no countdown.
        /// </summary>
        public bool isOn = true;
        public int dropdownValue = 0;
        public long endTimeTicks = 0;
    }
}
