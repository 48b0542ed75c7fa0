using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace Norrano.FanHub.HumanInterfaceDevices
{
    /// <summary>
    /// One sensor reading reported by a fan hub: a fan's speed ("Fan 1".."Fan n", RPM) or a
    /// temperature input (degrees Celsius).
    /// </summary>
    public class HIDHardwareMonitorData : HardwareMonitoredData
    {
    }
}
