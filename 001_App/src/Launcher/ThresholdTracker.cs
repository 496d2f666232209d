/*
 * After three or more resets, reports when a value of at least 10 exceeds the baseline recorded
 * since the last reset by 5 or more.
 */
namespace App.Launcher;

public sealed class ThresholdTracker
{
	private int resetCount;

	private double? baseline;

	public bool ShouldTrigger(double value, bool reset)
	{
		if (reset)
		{
			resetCount++;
			baseline = null;
			return false;
		}
		baseline ??= value;
		if (resetCount >= 3 && value >= 10.0)
		{
			return value - baseline.Value >= 5.0;
		}
		return false;
	}

	public bool IsBelowThreshold => resetCount < 3;
}
