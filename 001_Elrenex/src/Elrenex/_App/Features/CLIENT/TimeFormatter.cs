/*
 * Turns a past instant into a short "time ago" label, such as 5m, 3h or 2w, by comparing it with
 * the current UTC time. The Unix-timestamp and string overloads convert their input to a DateTime
 * and pass it to the DateTime version.
 */
using System;
using UnityEngine;

namespace Elrenex._App.Features.CLIENT
{
    public static class TimeFormatter
    {
        public static string FormatTimeSince(DateTime pastTime)
        {
            // DateTime subtraction ignores Kind, so pastTime must already be UTC. A future time
            // gives a negative span, which returns "just now".
            var timeSpan = DateTime.UtcNow - pastTime;

            if (timeSpan.TotalMinutes < 1)
                return "just now";

            if (timeSpan.TotalHours < 1)
            {
                int minutes = (int)timeSpan.TotalMinutes;
                return $"{minutes}m";
            }

            if (timeSpan.TotalDays < 1)
            {
                int hours = (int)timeSpan.TotalHours;
                return $"{hours}h";
            }

            if (timeSpan.TotalDays < 7)
            {
                int days = (int)timeSpan.TotalDays;
                return $"{days}d";
            }

            if (timeSpan.TotalDays < 30)
            {
                // For example, 20 days gives 2w and 29 days gives 4w.
                int weeks = (int)(timeSpan.TotalDays / 7);
                return $"{weeks}w";
            }

            if (timeSpan.TotalDays < 365)
            {
                // Uses 30-day months, so 364 days gives 12M.
                int months = (int)(timeSpan.TotalDays / 30);
                return $"{months}M";
            }

            {
                // Uses 365-day years, so 800 days gives 2y.
                int years = (int)(timeSpan.TotalDays / 365);
                return $"{years}y";
            }
        }

        public static string FormatTimeSince(long unixTimestamp)
        {
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The timestamp is in seconds since the Unix epoch, not milliseconds.
            DateTime pastDateTime = epochStart.AddSeconds(unixTimestamp);
            return FormatTimeSince(pastDateTime);
        }

        public static string FormatTimeSince(string timeString, string format = "yyyy-MM-dd HH:mm:ss")
        {
            try
            {
                // A string without a time zone is read as UTC, and one with a zone is converted to
                // UTC. Only FormatException is caught, so a null string throws
                // ArgumentNullException out of this method.
                DateTime pastTime = DateTime.Parse(timeString, null,
                    System.Globalization.DateTimeStyles.AssumeUniversal |
                    System.Globalization.DateTimeStyles.AdjustToUniversal);
                return FormatTimeSince(pastTime);
            }
            catch (FormatException)
            {
                Debug.LogWarning($"Không thể phân tích chuỗi thời gian: {timeString} với định dạng: {format}");
                return "Unknown time";
            }
        }
    }
}
