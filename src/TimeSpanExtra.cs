/*
 * Extension helpers that convert between TimeSpan and minutes and format durations.
 */
using UnityEngine;
using System;

public static class TimeSpanExtra {
	/// <summary>
	/// Uses total hours, so 1 day 2 h 5 min 9 s gives PT26H5M9S.
	/// </summary>
	public static string ToJSDurationString(this TimeSpan ts) {
		return string.Format(
			"PT{0}H{1}M{2}S", 
			(int)ts.TotalHours,
			ts.Minutes, 
			ts.Seconds);
	}

	public static float ToMyFormatString(this TimeSpan ts) {
		// Fractional minutes: 1 h 30 min 30 s gives 90.5, and milliseconds are dropped.
		return (int)ts.TotalHours * 60 + ts.Minutes + ts.Seconds / 60.0f;
	}

	public static TimeSpan ToTimeSpan(this float minutes) {
		return TimeSpan.FromMinutes (minutes);
	}

	public static string ToNiceString(this TimeSpan ts) {
		string result = string.Empty;

		// Days and hours appear only when at least one full unit exists; minutes always appear,
		// and seconds never do.
		if (Mathf.FloorToInt ((float)ts.TotalDays) > 0) {
			result += ts.Days + " วัน ";
		}

		if (Mathf.FloorToInt ((float)ts.TotalHours) > 0) {
			result += ts.Hours + " ชั่วโมง ";
		}

		result += ts.Minutes + " นาที ";

		return result;
	}
}
