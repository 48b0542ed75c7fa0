/*
 * Runs the console's calibration, target-speed, fixed-duty and easy-profile background workers
 * against simulated hub 0, then checks what they stored in the registry and what the hub's fans
 * report afterwards. The constructor builds the starting point every test relies on: a hwmon
 * folder reading 40 °C, a fresh registry, a selected profile group filled with the Data-level
 * curves, and those curves pushed to each fan. Each test starts one worker through Run, which
 * blocks until the worker completes. Results are read back through ReadProfile, which reads group
 * 0's current profile, and FanSpeed, which reads the hub's "Fan N" sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using SmartFanConsole.MetroDialog.FanHub;
using SmartFanConsole.Utilities;
using Xunit;

namespace SmartFan.Tests
{
    /// <summary>
    /// The console's background workers, run as its dialogs run them, on simulated hub 0 set up
    /// as MainWindow sets up a hub (enabled, default profile group, curves applied), at 40 °C.
    /// </summary>
    public class ConsoleWorkerTests
    {
        private readonly IFanControlHubBase m_hub;
        private readonly FanHubDeviceInfo m_info;

        public ConsoleWorkerTests()
        {
            // The GUID keeps each test instance's folder apart. The last path part is hwmon0
            // because SMARTFAN_HWMON_DIR is later set to its parent, the folder that contains
            // hwmon0.
            string hwmon = Path.Combine(Path.GetTempPath(), "smartfan-console-hwmon-" + Guid.NewGuid().ToString("N"), "hwmon0");
            List<IFanControlHubBase> hubs = new List<IFanControlHubBase>();
            FanHubDeviceInfo info = null;
            uint groupIndex = 0;

            TestRegistry.Use();
            Directory.CreateDirectory(hwmon);
            File.WriteAllText(Path.Combine(hwmon, "name"), "board");
            // hwmon temperature files hold millidegrees, so 40000 is the 40 °C that every
            // expectation below assumes.
            File.WriteAllText(Path.Combine(hwmon, "temp1_input"), "40000");
            Environment.SetEnvironmentVariable("SMARTFAN_HWMON_DIR", Path.GetDirectoryName(hwmon));
            Environment.SetEnvironmentVariable("SMARTFAN_HUB_COUNT", "1");

            FanHubDeviceManagement.Instance.Get(ref hubs);
            m_hub = hubs[0];
            m_hub.Initialize();
            m_hub.Enable(true);
            // Three zero duties, one per fan, start every fan stopped, so later speeds come only
            // from the curves applied below.
            m_hub.SetFanPWM(new List<byte>() { 0, 0, 0 });
            // The info is built from the live hub's vendor, product ID, fan count and input count.
            // The same info is passed to every store opened in these tests, so they all address
            // hub 0's entries.
            FanHubDeviceInfoConverter.To(0, m_hub.Vendor, m_hub.ProductID, (uint)m_hub.FanControlCount, (uint)m_hub.TemperatureInCount, ref info);
            m_info = info;

            // On a fresh registry the first group written gets index 0. That is why ReadProfile
            // can open group 0 without reading the selection back.
            new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info).Write("Profile", ref groupIndex);
            using (FanHubProfileGroupSelectionRegister selection = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info))
            using (FanHubProfileCreator creator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info, groupIndex))
            {
                selection.Write(groupIndex);
                // Writing the Data level fills the group's curves. The loop below then reads each
                // fan's curve, converts it to a hardware config and sets it on that fan.
                creator.Write(SmartFanLevels.Data);
            }

            for (int i = 0; i < m_hub.FanControlCount; i++)
            {
                FanControlConfig fanControlConfig = new FanControlConfig();
                HIDDataConverter.To(ReadProfile(i), ref fanControlConfig);
                m_hub.Set(i, fanControlConfig);
            }
        }

        [Fact]
        public void CalibrationStoresASpeedTableForEachTurningFanAndNoneForAStoppedOne()
        {
            // Both hold times are stored as zero before the worker is created, and Run allows the
            // whole sweep only 30 seconds.
            using (RegistryKey preferences = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Norrano\\SmartFanConsole\\Calibration"))
            {
                preferences.SetValue("DefaultHoldTime", 0, RegistryValueKind.DWord);
                preferences.SetValue("EnhancementHoldTime", 0, RegistryValueKind.DWord);
            }

            using (FanHubSpeedDataRegistry tables = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info))
            {
                // A table from an earlier calibration of the third fan, which now has no fan.
                tables.Write(2, new List<FanSpeedData>() { new FanSpeedData() { PwmPercetage = 100, RPM = 2000 } });
                // With the hub limited to two fans, the third fan is stopped during the sweep. The
                // finally block clears the variable even if the worker fails, so the reduced fan
                // count cannot carry into other tests.
                Environment.SetEnvironmentVariable("SMARTFAN_HUB_FANS", "2");
                try
                {
                    // Progress and cancellation are enabled as the dialog enables them, and the
                    // worker gets no argument.
                    FanHubCalibrationBackgroundWorker worker = new FanHubCalibrationBackgroundWorker(m_hub, 0) { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                    Run(worker, null);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("SMARTFAN_HUB_FANS", null);
                }

                for (int i = 0; i < 2; i++)
                {
                    List<FanSpeedData> table = new List<FanSpeedData>();

                    Assert.True(tables.Read(i, ref table));
                    // Each stored table has eleven rows, one per 10 % duty step from 100 down to
                    // 0.
                    Assert.Equal(new[] { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10, 0 }, table.ConvertAll(a => a.PwmPercetage));
                    Assert.Equal(2000f, table[0].RPM);
                    for (int k = 1; k < table.Count; k++)
                    {
                        // Each row's RPM is at least 1 and at least 1 below the row above. Speeds
                        // therefore fall strictly with duty, and even the 0 % row records a
                        // turning fan.
                        Assert.InRange(table[k].RPM, 1f, table[k - 1].RPM - 1f);
                    }
                }
                // The third fan's old table is removed rather than kept, because the sweep found
                // that fan stopped.
                Assert.False(tables.IsExist(2));
            }

            // The sweep's overrides are released: the fans follow their curves again.
            Assert.Equal(FanSpeed(0), FanSpeed(1));
            // Equal speeds below 2000 mean both fans are back on their 40 °C curve rather than
            // held at a sweep duty.
            Assert.InRange(FanSpeed(0), 1f, 1999f);
        }

        [Fact]
        public void AdjacentSpeedFindsAndStoresTheDutyOfTheTargetSpeed()
        {
            List<FanSpeedData> table = new List<FanSpeedData>();

            // The table has eleven rows with RPM = duty × 20, so 100 % gives 2000 RPM and 50 %
            // gives exactly the 1000 RPM requested below.
            for (int duty = 100; duty >= 0; duty -= 10)
            {
                table.Add(new FanSpeedData() { PwmPercetage = duty, RPM = duty * 20f });
            }

            using (FanHubSpeedDataRegistry tables = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info))
            {
                tables.Write(1, table);
            }

            // The argument asks for 1000 RPM on fan 1 of hub 0, the only fan with a stored table.
            Run(new FanHubAdjacentSpeedBackgroundWorker(m_hub, 0) { WorkerReportsProgress = true, WorkerSupportsCancellation = true },
                new FanHubAdjacentSpeed() { DeviceSequenceID = 0, FanControlIndex = 1, FanSpeed = 1000 });

            SmartFanMultiCurveConfig stored = ReadProfile(1);
            Assert.Equal(FanConfigMode.FixedMode, stored.Mode);
            // 1000 RPM lies on the 50 % row. 50 % of 255 is 127.5, which is stored rounded as the
            // raw duty 128.
            Assert.Equal(128, stored.FixedModeConfig.FanConfig.StartPWM);
            Assert.Equal(1000, stored.FixedModeConfig.FanConfig.FanSpeed);
            // The simulated fan is allowed 10 % either side of the target.
            Assert.InRange(FanSpeed(1), 900f, 1100f);
            // Fan 0 stays in smart mode, so only the targeted fan is switched to fixed mode.
            Assert.Equal(FanConfigMode.SmartMode, ReadProfile(0).Mode);
        }

        [Fact]
        public void FixedPwmStoresAndSetsOneFansDuty()
        {
            RunWorkerCompletedEventArgs completed = Run(
                new FanHubFixedPwmBackgroundWorker(m_hub, 0) { WorkerReportsProgress = true, WorkerSupportsCancellation = true },
                new FanHubFixedPwm() { DeviceSequenceID = 0, FanControlIndex = 2, FanPwmPercetage = 40, FanSpeed = 800 });

            SmartFanMultiCurveConfig stored = ReadProfile(2);
            Assert.Equal(true, completed.Result);
            Assert.Equal(FanConfigMode.FixedMode, stored.Mode);
            // 40 % of 255 is 102, which is stored as the raw StartPWM. The requested 800 RPM is
            // stored beside it.
            Assert.Equal(102, stored.FixedModeConfig.FanConfig.StartPWM);
            Assert.Equal(800, stored.FixedModeConfig.FanConfig.FanSpeed);
            Assert.Equal(800f, FanSpeed(2));
            Assert.Equal(FanConfigMode.SmartMode, ReadProfile(0).Mode);
        }

        [Fact]
        public void FixedPwmWithoutAStoredProfileLeavesTheFanAlone()
        {
            // The speed is taken before the registry is replaced, for comparison afterwards.
            float speed = FanSpeed(2);

            // Calling TestRegistry.Use again leaves the worker no stored profile to change.
            TestRegistry.Use();
            RunWorkerCompletedEventArgs completed = Run(
                new FanHubFixedPwmBackgroundWorker(m_hub, 0) { WorkerReportsProgress = true, WorkerSupportsCancellation = true },
                new FanHubFixedPwm() { DeviceSequenceID = 0, FanControlIndex = 2, FanPwmPercetage = 40, FanSpeed = 800 });

            // With no profile the worker completes with a null result instead of true, and fan 2
            // keeps the speed it had.
            Assert.Null(completed.Result);
            Assert.Equal(speed, FanSpeed(2));
        }

        [Fact]
        public void EasyProfileWritesThePresetAndSetsEachFan()
        {
            SmartFanControlConfig full = null;
            SmartFanLevels level = SmartFanLevels.Unknown;
            uint groupIndex = 0;

            // The Full preset is fetched directly, so the curves the worker stores can be compared
            // with it.
            new SmartFanMultiCurveConfigProfileModulator().GetProfile(SmartFanBasicModes.Full, false, out full);
            // At 40 °C the fans are not yet at full speed, so the 2000 RPM checks below show the
            // worker's effect.
            Assert.NotEqual(2000f, FanSpeed(0));

            // Unlike the other workers, this one runs with progress and cancellation left off.
            RunWorkerCompletedEventArgs completed = Run(new FanHubEasyProfileBackgroundWorker(m_hub, 0),
                new FanHubEasyProfileConfig() { DeviceSequenceID = 0, Mode = SmartFanBasicModes.Full });

            Assert.Equal(true, completed.Result);
            using (FanHubProfileCreator creator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info, groupIndex))
            {
                // The level is read from group 0, the group the constructor selected, and cast to
                // a basic mode for comparison.
                Assert.True(creator.Read(ref level));
                Assert.Equal(SmartFanBasicModes.Full, (SmartFanBasicModes)level);
            }

            for (int i = 0; i < m_hub.FanControlCount; i++)
            {
                Assert.Equal(full, ReadProfile(i).SmartModeConfig);
                Assert.Equal(2000f, FanSpeed(i));
            }
        }

        /// <summary>
        /// Starts the worker and blocks the test thread on an event that RunWorkerCompleted sets.
        /// ret is assigned before Set, so it is visible once Wait returns. A worker that takes
        /// longer than 30 seconds or ends with an exception fails the test here. Otherwise the
        /// completion arguments are returned so callers can check Result.
        /// </summary>
        private static RunWorkerCompletedEventArgs Run(BackgroundWorker worker, object argument)
        {
            RunWorkerCompletedEventArgs ret = null;
            ManualResetEventSlim done = new ManualResetEventSlim(false);

            worker.RunWorkerCompleted += (sender, e) => { ret = e; done.Set(); };
            worker.RunWorkerAsync(argument);
            Assert.True(done.Wait(30000));
            Assert.Null(ret.Error);
            return ret;
        }

        /// <summary>
        /// Reads one fan's entry in group 0's current profile, with the store opened with false as
        /// its last argument. A missing entry fails the assertion instead of returning defaults.
        /// </summary>
        private SmartFanMultiCurveConfig ReadProfile(int fanIndex)
        {
            SmartFanMultiCurveConfig ret = new SmartFanMultiCurveConfig();

            using (FanHubProfileRegisterCurrent current = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, m_info, 0, false))
            {
                Assert.True(current.Read(fanIndex, ref ret));
            }

            return ret;
        }

        /// <summary>
        /// Hub sensors are titled with one-based fan numbers, so fan index 0 is "Fan 1". The value
        /// returned is compared with RPM figures throughout.
        /// </summary>
        private float FanSpeed(int fanIndex)
        {
            List<HIDHardwareMonitorData> datas = new List<HIDHardwareMonitorData>();

            m_hub.GetHardwareMonitor(ref datas);
            return datas[FindData.IndexOf(datas, SensorTypes.Fan, "Fan " + (fanIndex + 1))].Value;
        }
    }
}
