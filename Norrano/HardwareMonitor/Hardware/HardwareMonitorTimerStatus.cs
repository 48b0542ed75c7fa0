namespace Norrano.HardwareMonitor.Hardware
{
    /// <summary>
    /// State of a hardware-monitor timer.
    /// </summary>
    public enum HardwareMonitorTimerStatus
    {
        Stop = 0,

        Running = 1,
    }
}
