/*
 * One reading of a sensor, with its type, title, device number, value, unit and time. Clone is a
 * MemberwiseClone, so the copy shares the same strings and copies every other field by value.
 */
using System;

namespace Norrano.EnvironmentControl.Common.HardwareMonitor
{
    /// <summary>
    /// One sensor reading.
    /// </summary>
    public class HardwareMonitoredData : ICloneable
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

        #region Methods

        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
