/*
 * Chooses a ProcessMode from three flags, returning On only after enough consecutive idle calls
 * with work pending.
 */
using App.Strings;

namespace App.Archives;

public sealed class RestartPolicy
{
    private readonly int requiredStreak;

    private int streak;

    public RestartPolicy(int requiredStreak = 5)
    {
        if (requiredStreak < 1)
        {
            throw new ArgumentOutOfRangeException(StringTable.GetString770());
        }

        this.requiredStreak = requiredStreak;
    }

    public ProcessMode Decide(bool ownerAlive, bool gameRunning, bool workPending)
    {
        // Returning Standby leaves streak unchanged, so idle counting resumes where it stopped.
        if (!workPending)
            return ProcessMode.Standby;

        if (ownerAlive || gameRunning)
        {
            streak = 0;
            return ProcessMode.Off;
        }

        streak++;

        // With the default of 5, four idle calls return Off and the fifth returns On.
        if (streak < requiredStreak)
            return ProcessMode.Off;

        return ProcessMode.On;
    }
}
