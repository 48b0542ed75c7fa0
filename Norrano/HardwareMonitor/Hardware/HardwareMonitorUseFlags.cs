using System;

namespace Norrano.HardwareMonitor.Hardware
{
    /// <summary>
    /// Who still needs hardware-monitor readings.
    /// </summary>
    [Flags]
    public enum HardwareMonitorUseFlags
    {
        None = 0x0,

        /// <summary>The console shows the readings.</summary>
        UserInterface = 0x1,
    }
}
