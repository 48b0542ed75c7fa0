using System;
using System.Collections.Generic;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Devices;

namespace Norrano.FanHub.Configuration
{
    public static class FanHubTemperatureInConverter
    {
        #region Methods

        /// <summary>
        /// Builds the external temperatures a hub gets through SetTemperature: one value (°C) per
        /// fan channel in channel order, the reading of the external input (motherboard or
        /// DigitalIO) the channel's curve takes, 0 for a channel on one of the hub's own inputs or
        /// whose reading is missing. The list stays empty when no curve takes an external input.
        /// </summary>
        public static bool Extract(List<SmartFanMultiCurveConfig> curves, List<HardwareMonitoredData> readings, ref List<int> temperatures)
        {
            bool bRet = false;
            bool bAnyExternal = false;
            ProductDeviceTypes inputDeviceType = ProductDeviceTypes.None;
            HardwareMonitoredData reading = null;

            temperatures.Clear();
            foreach (SmartFanMultiCurveConfig eachCurve in curves)
            {
                reading = null;
                inputDeviceType = SmartFanMultiCurveConfigConverter.ToProductDeviceType(eachCurve.TemperatureInputSelection);
                if ((ProductDeviceTypes.Motherboard == inputDeviceType) || (ProductDeviceTypes.DigitalIO == inputDeviceType))
                {
                    bAnyExternal = true;
                    reading = readings.Find(eachReading => TemperatureInputIndexConverter.UuidToTemperatureInputIndex(eachReading.DeviceUUID) == eachCurve.TemperatureInputSelection);
                }

                temperatures.Add((null != reading) ? (int)Math.Round(reading.Value) : 0);
            }

            if (false == bAnyExternal)
            {
                temperatures.Clear();
            }

            bRet = bAnyExternal;
            return bRet;
        }

        #endregion
    }
}
