namespace Norrano.EnvironmentControl.Common.HardwareMonitor
{
    /// <summary>
    /// Where hardware-monitor readings come from.
    /// </summary>
    public enum HardwareMonitorSourceTypes
    {
        /// <summary>Not initialized.</summary>
        None = 0,

        /// <summary>The board's Super I/O sensor chip.</summary>
        SPIO = 1,
    }
}
