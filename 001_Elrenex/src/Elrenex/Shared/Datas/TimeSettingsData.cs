/*
 * Serializable time-of-day settings: a dynamic flag, the day length and the current time.
 */
using System;

namespace Elrenex.Shared.Datas
{
    [Serializable]
    public class TimeSettingsData
    {
        public bool IsDynamic { get; set; }
        public float DayLength { get; set; }
        public float CurrentTime { get; set; }
    }
}
