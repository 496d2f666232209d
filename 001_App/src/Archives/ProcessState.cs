/*
 * Declares the process lifecycle states with fixed numeric values, plus a three-level mode.
 */
namespace App.Archives
{
    internal enum ProcessState {
        Idle = 0,
        Starting = 1,
        Running = 2,
        Paused = 3,
        Stopping = 4,
        Stopped = 5
    }

    public enum ProcessMode {
        Off,
        Standby,
        On
    }
}
