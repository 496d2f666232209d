/*
 * Tracks an on/off activity signal over time and turns it into a JSON notification payload only
 * while the activity is recent. Callers feed observations to Observe and ask BuildPayload for
 * output. That returns null unless the instance is enabled, active, unsuppressed and within its
 * time window. Otherwise it serializes elapsed minutes, an optional failure-count prefix and up to
 * two links that pass IsAllowedUrl.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using App.Strings;

namespace App.Launcher;

internal sealed class NotificationThrottle
{
	public static readonly TimeSpan ShortWindow = TimeSpan.FromSeconds(90.0);

	public static readonly TimeSpan LongWindow = TimeSpan.FromSeconds(150.0);

	public static readonly TimeSpan ResendWindow = TimeSpan.FromSeconds(90.0);

	public bool IsEnabled;

	public bool IsActive;

	public DateTimeOffset? ActiveSince;

	public DateTimeOffset? LastEventTime;

	public DateTimeOffset? QuietSince;

	public bool IsSuppressed;

	public int? FailureCount;

	public int? MaxFailures;

	public DateTimeOffset LastSentAt;

	/// <summary>
	/// Clears the activity fields and sets IsActive; IsEnabled, the failure counts and LastSentAt
	/// are left unchanged, as in Deactivate.
	/// </summary>
	public void Reset()
	{
		IsActive = true;
		ActiveSince = null;
		LastEventTime = null;
		QuietSince = null;
		IsSuppressed = false;
	}

	public void Deactivate()
	{
		IsActive = false;
		ActiveSince = null;
		LastEventTime = null;
		QuietSince = null;
		IsSuppressed = false;
	}

	/// <summary>
	/// true records or refreshes activity and ends quiet or suppression; false suppresses until the
	/// next true; null starts a quiet period, keeping its first timestamp. Nothing changes while
	/// inactive.
	/// </summary>
	public void Observe(bool? state, DateTimeOffset now)
	{
		if (IsActive)
		{
			if (state == true)
			{
				ActiveSince ??= now;
				LastEventTime = now;
				QuietSince = null;
				IsSuppressed = false;
			}
			else if (state == false)
			{
				IsSuppressed = true;
				QuietSince = null;
			}
			else
			{
				QuietSince ??= now;
			}
		}
	}

	public string? BuildPayload(DateTimeOffset now)
	{
		if (!IsEnabled)
		{
			return null;
		}
		if (!IsActive)
		{
			return null;
		}
		if (IsSuppressed)
		{
			return null;
		}
		if (!ActiveSince.HasValue || !LastEventTime.HasValue)
		{
			return null;
		}
		// Without a quiet period the payload expires 150 s after the last true; during one it
		// expires 90 s after quiet began. Example: last true at 0 s, quiet from 60 s, now 140 s
		// gives 80 s < 90 s, so a payload is built; at 151 s it is null.
		TimeSpan? elapsed = !QuietSince.HasValue ? now - LastEventTime : now - QuietSince;
		TimeSpan limit = !QuietSince.HasValue ? LongWindow : ShortWindow;
		if (elapsed >= limit)
		{
			return null;
		}
		// Whole minutes rounded down, never negative; active since 0 s with now at 150 s gives 2.
		int minutes = Math.Max(0, (int)(now - ActiveSince).Value.TotalMinutes);
		string message = $"{minutes}{StringTable.Text172()}";
		// The prefix appears only for a non-negative count when LastSentAt lies within the last 90
		// s and no more than 5 s ahead of now.
		if (FailureCount.HasValue && FailureCount >= 0 && LastSentAt <= now.AddSeconds(5.0) && now - LastSentAt < ResendWindow)
		{
			// The form with MaxFailures is used only when MaxFailures is positive and the count
			// does not exceed it; otherwise the count stands alone.
			string prefix = !MaxFailures.HasValue || !(MaxFailures > 0) || !(FailureCount <= MaxFailures) ? $"{FailureCount}{StringTable.Text173()}" : $"{FailureCount}{StringTable.Text126()}{MaxFailures}{StringTable.Text173()}";
			message = $"{prefix}{StringTable.Text174()}{message}";
		}
		List<Dictionary<string, string>> links = new List<Dictionary<string, string>>();
		if (IsAllowedUrl(StringTable.Text017()))
		{
			links.Add(new Dictionary<string, string>
			{
				[StringTable.Text175()] = StringTable.Text176(),
				[StringTable.Text102()] = StringTable.Text017()
			});
		}
		if (IsAllowedUrl(StringTable.Text177()))
		{
			links.Add(new Dictionary<string, string>
			{
				[StringTable.Text175()] = StringTable.Text178(),
				[StringTable.Text102()] = StringTable.Text177()
			});
		}
		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			[StringTable.Text179()] = 0,
			[StringTable.Text180()] = StringTable.Text181(),
			[StringTable.Text182()] = message
		};
		payload[StringTable.Text183()] = new Dictionary<string, object>
		{
			[StringTable.Text184()] = ActiveSince.Value.ToUnixTimeSeconds()
		};
		payload[StringTable.Text185()] = new Dictionary<string, string>
		{
			[StringTable.Text186()] = StringTable.Text187(),
			[StringTable.Text188()] = StringTable.Text077()
		};
		payload[StringTable.Text189()] = links;
		return JsonSerializer.Serialize(payload);
	}

	/// <summary>
	/// Accepts only absolute URIs whose scheme equals a fixed string and that carry no user info.
	/// </summary>
	private static bool IsAllowedUrl(string url)
	{
		if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.Scheme == StringTable.Text123())
		{
			return string.IsNullOrEmpty(uri.UserInfo);
		}
		return false;
	}
}
