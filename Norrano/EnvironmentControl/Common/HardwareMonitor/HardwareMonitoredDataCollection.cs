using System.Collections.Generic;

namespace Norrano.EnvironmentControl.Common.HardwareMonitor
{
    /// <summary>
    /// Readings of one sensor source.
    /// </summary>
    public class HardwareMonitoredDataCollection : List<HardwareMonitoredData>
    {
    }
}
