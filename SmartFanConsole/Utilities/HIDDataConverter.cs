/*
 * Copies monitoring readings and fan settings between the HID-side types and the types used by the
 * console's controls. Each overload returns early when the destination is null and otherwise
 * clears it before filling it; the list overloads also stop right after clearing when the source
 * list is empty. The first overload merges repeated fan readings so that a fan index appears once,
 * preferring a non-zero speed. The configuration overloads chain: the multi-curve version picks
 * the fixed or smart curve and hands it to the single-curve version, which writes the main fields
 * and rebuilds the extra vectors.
 */
using System.Collections.Generic;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Metro.SmartFan.Controls;
using SmartFanConsole.Extensions;

namespace SmartFanConsole.Utilities
{
    public static class HIDDataConverter
    {
        /// <summary>
        /// Non-fan readings are copied one for one; fan readings are keyed by the fan index decoded
        /// from DeviceUUID, so several readings for the same fan collapse into one entry.
        /// sourceDatas is read without a null check and must be a list.
        /// </summary>
        public static void To(List<HIDHardwareMonitorData> sourceDatas, ref List<HardwareMonitoredData> destinationData)
        {
            if (destinationData == null)
                return;

            if (destinationData.Count > 0)
                destinationData.Clear();

            // Clearing comes first, so an empty source leaves an empty destination rather than
            // stale data.
            if (sourceDatas.Count == 0)
                return;

            // 記錄要被拔掉的風扇編號
            var detachedFanIndexes = new List<int>();

            // detachedFanIndexes holds indexes whose stored reading is 0 or below. Example for fan
            // index 2 with readings 0, 1200, 900: 0 is stored and the index recorded; 1200
            // replaces it and the index is dropped; 900 finds a stored non-zero value and is
            // ignored, leaving one entry at 1200.
            foreach (var tempSource in sourceDatas)
            {
                // 記錄非風扇裝置
                if (!tempSource.Type.IsFan())
                {
                    destinationData.Add(new HardwareMonitoredData()
                    {
                        Type = tempSource.Type,
                        Title = tempSource.Title,
                        DeviceUUID = tempSource.DeviceUUID,
                        Value = tempSource.Value,
                        Unit = tempSource.Unit,
                        DetectionTime = tempSource.DetectionTime,
                        DisplayItem = tempSource.DisplayItem,
                    });
                    // Non-fan entries bypass the merging below, so repeated non-fan readings are
                    // all kept.
                    continue;
                }

                // 處理風扇裝置
                var fanIndex = FanIndexConverter.UuidToFanIndex(tempSource.DeviceUUID);
                // 還未紀錄這個風扇編號
                if (detachedFanIndexes.Exists(a => a == fanIndex) == false &&
                    destinationData.Exists(a => a.Type == tempSource.Type && FanIndexConverter.UuidToFanIndex(a.DeviceUUID) == fanIndex) == false)
                {
                    // 若目前轉速是 0，則需要另外紀錄
                    if (tempSource.Value <= 0)
                        detachedFanIndexes.Add(fanIndex);

                    // A first zero-speed reading is still stored, so the fan stays listed until a
                    // non-zero reading replaces it. The stored-entry check matches Type and index,
                    // but the zero-speed list is keyed by index alone.
                    destinationData.Add(new HardwareMonitoredData()
                    {
                        Type = tempSource.Type,
                        Title = tempSource.Title,
                        DeviceUUID = tempSource.DeviceUUID,
                        Value = tempSource.Value,
                        Unit = tempSource.Unit,
                        DetectionTime = tempSource.DetectionTime,
                        DisplayItem = tempSource.DisplayItem,
                    });

                    // Once an index is recorded, or the fan is already in the destination, later
                    // readings only reach the lookup below.
                    continue;
                }

                // 否則代表風扇裝置已經被紀錄過了。
                // 找到已經被紀錄的裝置，若已經為非零值則無須理會其它顯示值
                var findResult = destinationData.Find(a => a.Type == tempSource.Type && FanIndexConverter.UuidToFanIndex(a.DeviceUUID) == fanIndex);
                // 如果已經被記錄紀錄的轉速為零，而新的值非零時必須要移除原本的紀錄，重加入一個非零的值。
                if (findResult != null)
                    if (findResult.Value <= 0 && tempSource.Value > 0)
                    {
                        // 紀錄非零值 ( 拿掉 0 值紀錄 )
                        detachedFanIndexes.Remove(fanIndex);
                        // The replacement is appended at the end, so a fan that first read 0 moves
                        // behind entries added after it.
                        destinationData.Remove(findResult);

                        destinationData.Add(new HardwareMonitoredData()
                        {
                            Type = tempSource.Type,
                            Title = tempSource.Title,
                            DeviceUUID = tempSource.DeviceUUID,
                            Value = tempSource.Value,
                            Unit = tempSource.Unit,
                            DetectionTime = tempSource.DetectionTime,
                            DisplayItem = tempSource.DisplayItem,
                        });
                    }

                // 既然已經有紀錄了，就放掉了
                continue;
            }
        }

        // 特定 Hardware monitor fan
        public static void To(List<HIDHardwareMonitorData> sourceDatas, SensorTypes destinationSensorType, ref List<UserControlData> destinationData)
        {
            if (destinationData == null)
                return;

            if (destinationData.Count > 0)
                destinationData.Clear();

            if (sourceDatas.Count == 0)
                return;

            UserControlData newUserControlData = null;
            // Keeps readings whose Type equals destinationSensorType, in source order. Index is
            // decoded from DeviceUUID only for Temperature and Fan; for other types the switch
            // matches nothing and Index keeps the value a new UserControlData starts with.
            foreach (var tempSource in sourceDatas)
            {
                newUserControlData = null;
                if (tempSource.Type == destinationSensorType)
                {
                    newUserControlData = new UserControlData();
                    newUserControlData.Title = tempSource.Title;
                    newUserControlData.Value = tempSource.Value;
                    switch (tempSource.Type)
                    {
                        case SensorTypes.Temperature:
                            newUserControlData.Index = Norrano.FanHub.Devices.TemperatureInputIndexConverter.UuidToTemperatureInputIndex(tempSource.DeviceUUID);
                            break;
                        case SensorTypes.Fan:
                            newUserControlData.Index = FanIndexConverter.UuidToFanIndex(tempSource.DeviceUUID);
                            break;
                    }

                    destinationData.Add(newUserControlData);
                }
            }
        }

        // 特定 Hardware monitor fan
        public static void To(List<HardwareMonitoredData> sourceDatas, SensorTypes destinationSensorType, ref List<UserControlData> destinationData)
        {
            if (destinationData == null)
                return;

            if (destinationData.Count > 0)
                destinationData.Clear();

            if (sourceDatas.Count == 0)
                return;

            UserControlData newUserControlData = null;
            // Same filter as the HID overload, applied to HardwareMonitoredData; fed the first
            // overload's output, it sees at most one entry per fan type and index.
            foreach (var tempSource in sourceDatas)
            {
                newUserControlData = null;
                if (tempSource.Type == destinationSensorType)
                {
                    newUserControlData = new UserControlData();
                    newUserControlData.Title = tempSource.Title;
                    newUserControlData.Value = tempSource.Value;
                    switch (tempSource.Type)
                    {
                        case SensorTypes.Temperature:
                            newUserControlData.Index = Norrano.FanHub.Devices.TemperatureInputIndexConverter.UuidToTemperatureInputIndex(tempSource.DeviceUUID);
                            break;
                        case SensorTypes.Fan:
                            newUserControlData.Index = FanIndexConverter.UuidToFanIndex(tempSource.DeviceUUID);
                            break;
                    }

                    destinationData.Add(newUserControlData);
                }
            }
        }

        /// <summary>
        /// FixedMode uses FixedModeConfig, while SmartMode and any other value use SmartModeConfig;
        /// both share the profile's TemperatureInputSelection. sourceDatas must not be null.
        /// </summary>
        public static bool To(SmartFanMultiCurveConfig sourceDatas, ref FanControlConfig destinationData)
        {
            bool bResult = false;

            if (destinationData == null)
                return bResult;

            if (destinationData.ExtraVectorConfigs.Count > 0)
                destinationData.ExtraVectorConfigs.Clear();

            switch (sourceDatas.Mode)
            {
                case FanConfigMode.FixedMode:
                    {
                        bResult = To(sourceDatas.FixedModeConfig, sourceDatas.TemperatureInputSelection, ref destinationData);
                    }
                    break;

                case FanConfigMode.SmartMode:
                default:
                    {
                        bResult = To(sourceDatas.SmartModeConfig, sourceDatas.TemperatureInputSelection, ref destinationData);
                    }
                    break;
            }

            return bResult;
        }

        /// <summary>
        /// Copies the main curve's limits, start PWM, slope and tolerance, but takes
        /// TemperatureInputSelection from the parameter rather than from sourceDatas. Extra vectors
        /// are rebuilt with only StartLimit and Slope carried over; other fields of each new
        /// FanExtraVectorConfig keep their initial values.
        /// </summary>
        public static bool To(SmartFanControlConfig sourceDatas, int sourceTemperatureInputSelection, ref FanControlConfig destinationData)
        {
            bool bResult = false;

            if (destinationData == null)
                return bResult;

            if (destinationData.ExtraVectorConfigs.Count > 0)
                destinationData.ExtraVectorConfigs.Clear();

            destinationData.MainFanConfig.TemperatureLimitValueOfFanOff = sourceDatas.FanConfig.TemperatureLimitValueOfFanOff;
            destinationData.MainFanConfig.TemperatureLimitValueOfFanStart = sourceDatas.FanConfig.TemperatureLimitValueOfFanStart;
            destinationData.MainFanConfig.TemperatureLimitValueOfFanFullSpeed = sourceDatas.FanConfig.TemperatureLimitValueOfFanFullSpeed;
            destinationData.MainFanConfig.StartPWM = sourceDatas.FanConfig.StartPWM;
            destinationData.MainFanConfig.Slope = sourceDatas.FanConfig.Slope;
            destinationData.MainFanConfig.DeltaTemperature = sourceDatas.FanConfig.DeltaTemperature;
            destinationData.MainFanConfig.TemperatureInputSelection = sourceTemperatureInputSelection;

            foreach (var tempSource in sourceDatas.ExtraVectorConfigs)
            {
                destinationData.ExtraVectorConfigs.Add(new Norrano.FanHub.Devices.FanExtraVectorConfig()
                {
                    StartLimit = tempSource.StartLimit,
                    Slope = tempSource.Slope,
                });
            }

            // Any non-null destination counts as success; the result does not depend on the source
            // content.
            bResult = true;

            return bResult;
        }

        /// <summary>
        /// Lists every profile group with Description as Title and Value 0, marking the one whose
        /// Index equals sourceProfileGroupIndex. If none matches, the first item is selected: for
        /// groups 0, 1, 2 and a requested index 5, item 0 ends up selected.
        /// </summary>
        public static void To(List<FanHubProfileGroup> sourceDatas, uint sourceProfileGroupIndex, ref List<UserControlData> destinationData)
        {
            bool bResult = false;

            if (destinationData == null)
                return;

            if (destinationData.Count > 0)
                destinationData.Clear();

            if (sourceDatas.Count == 0)
                return;

            UserControlData newUserControlData = null;
            foreach (var tempSource in sourceDatas)
            {
                newUserControlData = new UserControlData();
                newUserControlData.Title = tempSource.Description;
                newUserControlData.Index = (int)tempSource.Index;
                newUserControlData.Value = 0;
                // Every match is marked, so duplicate Index values would leave several items
                // selected.
                newUserControlData.IsSelected = tempSource.Index == sourceProfileGroupIndex;

                if (newUserControlData.IsSelected)
                    bResult = true;

                destinationData.Add(newUserControlData);
            }

            if (bResult == false &&
                destinationData.Count > 0)
            {
                destinationData[0].IsSelected = true;
            }
        }
    }


}
