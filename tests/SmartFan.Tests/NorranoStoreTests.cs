/*
 * Exercises the registry stores through the classes that the console and SmartFanSensord both use.
 * Each test starts on a fresh registry set up by the constructor. Hub(n) builds the key for a hub
 * with sequence number n, two fans and two inputs, so stores opened for different sequence numbers
 * address separate entries. Preset fetches a preset curve for comparisons. Some tests open two
 * objects on the same key and check that one sees what the other writes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.HardwareMonitor.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware.Mainboard;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using Xunit;

namespace SmartFan.Tests
{
    /// <summary>
    /// The registry stores both programs share: profiles, groups, calibration tables, mediators.
    /// </summary>
    public class NorranoStoreTests
    {
        public NorranoStoreTests()
        {
            // xUnit creates a new instance for every test, so every test starts from its own
            // TestRegistry.Use call.
            TestRegistry.Use();
        }

        [Fact]
        public void ProfileWrittenForHubReadsBackPerFan()
        {
            SmartFanControlConfig standard = Preset(SmartFanBasicModes.Standard);
            SmartFanControlConfig silent = Preset(SmartFanBasicModes.Silent);

            using (FanHubProfileRegisterCurrent writer = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 0, false))
            {
                // Writes are made per fan index, and the input selection is stored with the curve:
                // 64 for fan 0 and 2 for fan 1.
                Assert.True(writer.Write(0, new SmartFanMultiCurveConfig() { SmartModeConfig = standard, TemperatureInputSelection = 64 }));
                Assert.True(writer.Write(1, new SmartFanMultiCurveConfig() { SmartModeConfig = silent, TemperatureInputSelection = 2 }));
            }

            using (FanHubProfileRegisterCurrent reader = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 0, false))
            {
                SmartFanMultiCurveConfig fan0 = new SmartFanMultiCurveConfig();
                SmartFanMultiCurveConfig fan1 = new SmartFanMultiCurveConfig();
                SmartFanMultiCurveConfig fan2 = new SmartFanMultiCurveConfig();

                Assert.True(reader.Read(0, ref fan0));
                Assert.True(reader.Read(1, ref fan1));
                // Fan 2 was never written, so reading it fails even though the hub's profile
                // exists.
                Assert.False(reader.Read(2, ref fan2));
                Assert.Equal(standard, fan0.SmartModeConfig);
                Assert.Equal(64, fan0.TemperatureInputSelection);
                Assert.Equal(silent, fan1.SmartModeConfig);
                Assert.Equal(2, fan1.TemperatureInputSelection);
            }

            // Another hub keeps its own profile.
            using (FanHubProfileRegisterCurrent other = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(1), 0, false))
            {
                // The hub with sequence 1 has no profile, which shows the stores are keyed per
                // hub.
                Assert.False(other.IsExist());
            }
        }

        [Fact]
        public void CopyFromGroupIndexMakesCurrentEqualTheGroup()
        {
            SmartFanMultiCurveConfig fan = new SmartFanMultiCurveConfig();

            using (FanHubProfileCreator creator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 0))
            {
                // Fills group 0 with the Data level. This is also what a current profile opened
                // for group 1 reads before any copy: the Standard curve on fan 0.
                Assert.True(creator.Write(SmartFanLevels.Data));
            }

            FanHubProfileRegister group1 = new FanHubProfileRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 1);
            group1.Write(0, new SmartFanMultiCurveConfig() { SmartModeConfig = Preset(SmartFanBasicModes.Silent) });
            group1.Write(1, new SmartFanMultiCurveConfig() { SmartModeConfig = Preset(SmartFanBasicModes.Turbo) });

            using (FanHubProfileRegisterCurrent current = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 1, false))
            {
                Assert.True(current.Read(0, ref fan));
                // Before the copy, the current profile still holds the creator's Standard curves,
                // not group 1's.
                Assert.Equal(Preset(SmartFanBasicModes.Standard), fan.SmartModeConfig);

                // The copy replaces the current profile fan by fan with the curves of the group
                // given to the constructor, here group 1.
                Assert.True(current.CopyFromGroupIndex());
                Assert.True(current.Read(0, ref fan));
                Assert.Equal(Preset(SmartFanBasicModes.Silent), fan.SmartModeConfig);
                Assert.True(current.Read(1, ref fan));
                Assert.Equal(Preset(SmartFanBasicModes.Turbo), fan.SmartModeConfig);
            }

            // A group without curves leaves the current profile as it is.
            using (FanHubProfileRegisterCurrent empty = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 2, false))
            {
                // Group 2 has no curves, so the copy fails and fan 1 keeps group 1's Turbo curve.
                Assert.False(empty.CopyFromGroupIndex());
                Assert.True(empty.Read(1, ref fan));
                Assert.Equal(Preset(SmartFanBasicModes.Turbo), fan.SmartModeConfig);
            }
        }

        [Fact]
        public void NewGroupGetsNextIndexAndTheSelectionPointsAtIt()
        {
            FanHubProfileGroupMapRegister map = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0));
            List<FanHubProfileGroup> groups = new List<FanHubProfileGroup>();
            // The index starts at 7, so the 0 and 1 checked below can only come from the map.
            uint groupIndex = 7;

            using (FanHubProfileGroupSelectionRegister selection = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0)))
            {
                Assert.False(selection.Read(ref groupIndex));

                // The map returns each new index through the ref argument: 0 for the first group,
                // then 1.
                Assert.True(map.Write("Profile", ref groupIndex));
                Assert.Equal(0u, groupIndex);
                Assert.True(map.Write("Second", ref groupIndex));
                Assert.Equal(1u, groupIndex);
                Assert.True(selection.Write(groupIndex));

                // A deleted index is not given again.
                map.Delete(0);
                Assert.True(map.Write("Third", ref groupIndex));
                // After group 0 is deleted, the next index is 2, so a deleted index is not handed
                // out again even when it is the lowest free one.
                Assert.Equal(2u, groupIndex);

                Assert.True(selection.Read(ref groupIndex));
                // Deleting a group from the map does not move the selection, which still holds 1.
                Assert.Equal(1u, groupIndex);
            }

            Assert.True(map.Read(ref groups));
            // The map lists the remaining groups, 1 and 2, each with its description.
            Assert.Equal(new uint[] { 1, 2 }, groups.ConvertAll(eachGroup => eachGroup.Index));
            Assert.Equal("Third", groups[1].Description);
        }

        [Fact]
        public void SecondReaderOfTheCurrentProfileSeesChanged()
        {
            ManualResetEventSlim changed = new ManualResetEventSlim(false);

            // The watcher is built with the four-argument constructor, and the writer passes false
            // as a fifth argument. Only the watcher's Changed event is handled.
            using (FanHubProfileRegisterCurrent watcher = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 0))
            using (FanHubProfileRegisterCurrent writer = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0), 0, false))
            {
                watcher.Changed += (sender, e) => changed.Set();
                // No Changed event may arrive in 1.5 seconds without writes, so opening the stores
                // alone raises nothing.
                Assert.False(changed.Wait(1500));

                writer.Write(0, new SmartFanMultiCurveConfig() { SmartModeConfig = Preset(SmartFanBasicModes.Turbo) });
                // A write through the second store must reach the watcher within five seconds.
                Assert.True(changed.Wait(5000));
            }
        }

        [Fact]
        public void CalibrationTableRoundTrips()
        {
            List<FanSpeedData> table = new List<FanSpeedData>();
            List<FanSpeedData> readBack = new List<FanSpeedData>();

            for (int duty = 100; duty >= 0; duty -= 10)
            {
                // Eleven rows run from 100 % down to 0 % at 15.5 RPM per percent.
                table.Add(new FanSpeedData() { PwmPercetage = duty, RPM = duty * 15.5f });
            }

            using (FanHubSpeedDataRegistry registry = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, Hub(0)))
            {
                // IsAnyExist is false on a fresh registry and becomes true once any one fan's
                // table is written.
                Assert.False(registry.IsAnyExist());
                Assert.True(registry.Write(1, table));

                Assert.True(registry.IsAnyExist());
                Assert.False(registry.IsExist(0));
                // Fan 0 has no table, so its read fails; fan 1's table reads back.
                Assert.False(registry.Read(0, ref readBack));
                Assert.True(registry.Read(1, ref readBack));
            }

            Assert.Equal(table.ConvertAll(eachData => eachData.PwmPercetage), readBack.ConvertAll(eachData => eachData.PwmPercetage));
            // Duty and RPM are compared column by column, row order included.
            Assert.Equal(table.ConvertAll(eachData => eachData.RPM), readBack.ConvertAll(eachData => eachData.RPM));
        }

        [Fact]
        public void MediatorHandsPublishedReadingToReaderAndKeepsOtherUseFlags()
        {
            // Both mediators use the same name and so share one store. What the publisher writes,
            // the reader reads and is notified of.
            RegMotherboardMediator publisher = new RegMotherboardMediator("SmartFanSensord");
            RegMotherboardMediator reader = new RegMotherboardMediator("SmartFanSensord");
            ManualResetEventSlim available = new ManualResetEventSlim(false);
            List<HardwareMonitoredData> received = null;
            // This bit stands for another user of the readings and is set by the publisher.
            HardwareMonitorUseFlags otherUser = (HardwareMonitorUseFlags)0x2;
            HardwareMonitorUseFlags flag = HardwareMonitorUseFlags.None;

            reader.DataAvailable += (sender, e) => { received = e.NewData; available.Set(); };
            publisher.Write(new List<HardwareMonitoredData>()
            {
                new HardwareMonitoredData() { Type = SensorTypes.CPU, Title = "CPU", DeviceUUID = 514, Value = 47.5f, DetectionTime = DateTime.Now }
            });

            Assert.True(available.Wait(5000));
            // Exactly one reading arrives, with its value unchanged.
            Assert.Equal(47.5f, Assert.Single(received).Value);

            // The console sets and clears only its own bit, as FanHubAdvancedUserControl does.
            publisher.WriteUseFlag(otherUser);
            reader.ReadUseFlag(out flag);
            // ToByUserInterface with UserInterface adds that bit to the flags just read. The
            // stored flags therefore become 0x2 plus UserInterface.
            HardwareMonitorUseFlagRule.ToByUserInterface(HardwareMonitorUseFlags.UserInterface, flag, out flag);
            reader.WriteUseFlag(flag);
            publisher.ReadUseFlag(out flag);
            Assert.Equal(otherUser | HardwareMonitorUseFlags.UserInterface, flag);

            HardwareMonitorUseFlagRule.ToByUserInterface(HardwareMonitorUseFlags.None, flag, out flag);
            // With None, only the user-interface bit is cleared, and the other user's 0x2 remains.
            Assert.Equal(otherUser, flag);
        }

        private static FanHubDeviceInfo Hub(uint sequenceID)
        {
            FanHubDeviceInfo ret = null;

            // The arguments are, in order, the sequence number, vendor, product ID, fan count and
            // input count. The console fills the same order from a live hub.
            FanHubDeviceInfoConverter.To(sequenceID, 0x2F1D, 0x0101, 2, 2, ref ret);
            return ret;
        }

        private static SmartFanControlConfig Preset(SmartFanBasicModes mode)
        {
            SmartFanControlConfig ret = null;

            // A new modulator is made for each call, with false passed as in every other preset
            // fetch.
            new SmartFanMultiCurveConfigProfileModulator().GetProfile(mode, false, out ret);
            return ret;
        }
    }
}
