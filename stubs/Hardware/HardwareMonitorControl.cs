// Stands in for the board's Super I/O sensor chip: its CPU temperatures are the hwmon temperatures labelled "CPU".
using System;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.Globalization.Temperature;
using Norrano.HardwareMonitor.Hardware;

namespace Norrano.EnvironmentControl.HardwareMonitor
{
    /// <summary>
    /// Reads the sensors of one source (the Super I/O chip) once Initialize has opened it.
    /// </summary>
    public class HardwareMonitorControl
    {
        #region Fields

        /// <summary>
        /// Id of the first CPU temperature: the one the package-temperature path gives the CPU
        /// (MotherboardHardwareMonitorTimer), so a fan's input selection means the same reading
        /// whichever path supplies it.
        /// </summary>
        private const int VAL_CPU_DEVICE_UUID = 514;

        #endregion

        #region Properties

        /// <summary>
        /// The source Initialize opened; None before.
        /// </summary>
        public HardwareMonitorSourceTypes SourceType { get; private set; }

        #endregion

        #region Methods

        public bool Initialize(HardwareMonitorSourceTypes sourceType)
        {
            this.SourceType = sourceType;
            return true;
        }

        /// <summary>
        /// Fills the collection with the current CPU temperatures (hwmon temperatures whose label
        /// holds "CPU"); false and nothing added for another sensor type or before Initialize.
        /// </summary>
        public bool GetCurrentMonitoredData(SensorTypes sensorType, ref HardwareMonitoredDataCollection datas)
        {
            bool bRet = false;

            do
            {
                if ((this.SourceType != HardwareMonitorSourceTypes.SPIO) || (sensorType != SensorTypes.CPU))
                {
                    break;
                }

                foreach (HwmonTemperature temperature in HwmonFolder.ReadTemperatures())
                {
                    if (temperature.Label.IndexOf("CPU", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    datas.Add(new HardwareMonitoredData()
                    {
                        Type = SensorTypes.Temperature,
                        Title = temperature.Label,
                        DeviceUUID = VAL_CPU_DEVICE_UUID + datas.Count,
                        Value = temperature.Celsius,
                        Unit = TemperatureUnitConverter.CelsiusUnit,
                        DetectionTime = DateTime.Now,
                        DisplayItem = true
                    });
                }

                bRet = true;
            } while (false);

            return bRet;
        }

        #endregion
    }
}
