using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace UIUtil
{
    /// <summary>
    /// Fills the TMP_Dropdown beside it with the days of a month (1 to 28–31), keeping the chosen
    /// day when the new month still has it.
    /// </summary>
    [RequireComponent(typeof(TMP_Dropdown))]
    public class UniversalTMPDropDownTypes : MonoBehaviour
    {
        public void SetDays(int month, int year)
        {
            var dropdown = GetComponent<TMP_Dropdown>();
            if (dropdown == null || month < 1 || month > 12 || year < 1 || year > 9999) return;

            int days = DateTime.DaysInMonth(year, month);
            int selected = dropdown.value;
            var options = new List<string>(days);
            for (int day = 1; day <= days; day++) options.Add(day.ToString());

            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.SetValueWithoutNotify(Math.Min(selected, days - 1));
            dropdown.RefreshShownValue();
        }
    }
}
