using System;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace Norrano.FanHub.HumanInterfaceDevices
{
    /// <summary>
    /// One sensor reading reported by a fan hub: a fan's speed ("Fan 1".."Fan n", RPM) or a
    /// temperature input (degrees Celsius).
    /// </summary>
    public class HIDHardwareMonitorData
    {
        #region Properties

        public SensorTypes Type { get; set; }

        public string Title { get; set; }

        public int DeviceUUID { get; set; }

        public float Value { get; set; }

        public string Unit { get; set; }

        public DateTime DetectionTime { get; set; }

        public bool DisplayItem { get; set; }

        #endregion
    }
}
