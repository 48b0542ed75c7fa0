/*
 * Checks the console's converters with xUnit. HIDDataConverter is expected to rebuild its
 * destination lists, keep each fan once and each temperature reading, map a stored multi-curve
 * config to the hub curve of its mode, and mark the selected profile group.
 * WorkloadTemperaturePairConverter is checked in both directions between curves and chart points,
 * and on the full-speed profile, a null curve and a list with too few points. All readings come
 * from the Reading helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Metro.SmartFan.Controls;
using SmartFanConsole.Utilities;
using Xunit;

namespace SmartFan.Tests
{
    /// <summary>
    /// The console's converters between hub readings, stored curves, hub curves and chart points.
    /// </summary>
    public class ConsoleConverterTests
    {
        /// <summary>
        /// For the first fan, {0, 1200} must end as 1200 and {1200, 0, 900} must keep only 1200;
        /// {0, 0} must still leave one entry, at 0.
        /// </summary>
        [Theory]
        [InlineData(new float[] { 0, 1200 }, 1200f)]      // a zero reading gives way to a later speed
        [InlineData(new float[] { 1200, 0, 900 }, 1200f)] // the first speed stays, once
        [InlineData(new float[] { 0, 0 }, 0f)]            // a fan that does not turn appears once
        public void ReadingsKeepEachFanOnceAndEveryOtherReading(float[] firstFanReadings, float expected)
        {
            List<HIDHardwareMonitorData> source = new List<HIDHardwareMonitorData>();
            // The "stale" entry checks that the destination is cleared rather than appended to.
            List<HardwareMonitoredData> destination = new List<HardwareMonitoredData>() { new HardwareMonitoredData() { Title = "stale" } };

            // Temperatures surround every fan reading under one UUID, so three fan readings give
            // four temperatures, all of which must be kept.
            source.Add(Reading(SensorTypes.Temperature, TemperatureInputIndexConverter.FanHubUuidBase, 40));
            foreach (float value in firstFanReadings)
            {
                source.Add(Reading(SensorTypes.Fan, FanIndexConverter.FanUuidBase, value));
                source.Add(Reading(SensorTypes.Temperature, TemperatureInputIndexConverter.FanHubUuidBase, 40));
            }
            // The second fan has its own UUID and its single reading of 800 must survive
            // unchanged.
            source.Add(Reading(SensorTypes.Fan, FanIndexConverter.FanUuidBase + 1, 800));

            HIDDataConverter.To(source, ref destination);

            Assert.Equal(firstFanReadings.Length + 1, destination.Count(a => a.Type == SensorTypes.Temperature));
            // Exactly one value must remain for the first fan.
            Assert.Equal(new[] { expected }, destination.Where(a => a.Type == SensorTypes.Fan && a.DeviceUUID == FanIndexConverter.FanUuidBase).Select(a => a.Value));
            Assert.Equal(new[] { 800f }, destination.Where(a => a.DeviceUUID == FanIndexConverter.FanUuidBase + 1).Select(a => a.Value));
            Assert.DoesNotContain(destination, a => a.Title == "stale");
        }

        [Theory]
        [InlineData(SensorTypes.Fan, 900f, 2)]
        [InlineData(SensorTypes.Temperature, 41f, 65)]
        public void ReadingsOfOneTypeCarryTheirFanOrInputIndex(SensorTypes type, float value, int index)
        {
            List<HIDHardwareMonitorData> source = new List<HIDHardwareMonitorData>()
            {
                Reading(SensorTypes.Temperature, TemperatureInputIndexConverter.FanHubUuidBase + 1, 41),
                Reading(SensorTypes.Fan, FanIndexConverter.FanUuidBase + 2, 900),
            };
            // The default entry already present must be replaced, so Assert.Single holds.
            List<UserControlData> destination = new List<UserControlData>() { new UserControlData() };

            // Only readings of the given type are expected: the fan at FanUuidBase + 2 gives index
            // 2, and the temperature at FanHubUuidBase + 1 gives index 65.
            HIDDataConverter.To(source, type, ref destination);

            Assert.Single(destination);
            Assert.Equal(value, destination[0].Value);
            Assert.Equal(index, destination[0].Index);
        }

        [Theory]
        [InlineData(FanConfigMode.FixedMode, 102, 0)]
        [InlineData(FanConfigMode.Disable, 76, 1)]
        public void StoredCurveGivesTheHubTheCurveOfItsMode(FanConfigMode mode, int startPwm, int extraVectorCount)
        {
            // Input selection 65 must reach the main hub curve in both modes.
            SmartFanMultiCurveConfig source = new SmartFanMultiCurveConfig() { Mode = mode, TemperatureInputSelection = 65 };
            FanControlConfig destination = new FanControlConfig();

            // The smart curve has start PWM 76 and one segment, the fixed curve 102 and none. The
            // theory expects Fixed to give 102 with 0 segments, and Disable to give the smart
            // curve's 76 with 1 segment.
            source.SmartModeConfig.FanConfig.StartPWM = 76;
            source.SmartModeConfig.ExtraVectorConfigs.Add(new Norrano.EnvironmentControl.Common.CoolingDevice.Fan.FanExtraVectorConfig() { StartLimit = 50, Slope = 4 });
            source.FixedModeConfig.FanConfig.StartPWM = 102;
            // The segment already in the destination, with StartLimit 99, must not survive: the
            // expected counts are 0 or 1.
            destination.ExtraVectorConfigs.Add(new Norrano.FanHub.Devices.FanExtraVectorConfig() { StartLimit = 99 });

            Assert.True(HIDDataConverter.To(source, ref destination));
            Assert.Equal(startPwm, destination.MainFanConfig.StartPWM);
            Assert.Equal(65, destination.MainFanConfig.TemperatureInputSelection);
            Assert.Equal(extraVectorCount, destination.ExtraVectorConfigs.Count);
        }

        [Theory]
        [InlineData(2u, new[] { false, true })]
        [InlineData(9u, new[] { true, false })]
        public void ProfileGroupsSelectTheGivenIndexElseTheFirst(uint selection, bool[] expected)
        {
            // Selection 2 matches the group with Index 2 ("Quiet"); selection 9 matches none, so
            // the first group must be selected.
            List<FanHubProfileGroup> groups = new List<FanHubProfileGroup>()
            {
                new FanHubProfileGroup() { Index = 1, Description = "Profile" },
                new FanHubProfileGroup() { Index = 2, Description = "Quiet" },
            };
            List<UserControlData> destination = new List<UserControlData>();

            HIDDataConverter.To(groups, selection, ref destination);

            // Titles are taken from Description, in list order.
            Assert.Equal(new[] { "Profile", "Quiet" }, destination.Select(a => a.Title));
            Assert.Equal(expected, destination.Select(a => a.IsSelected));
        }

        [Fact]
        public void CurveRoundTripsThroughChartPoints()
        {
            SmartFanControlConfig curve = new SmartFanControlConfig();
            SmartFanControlConfig back = new SmartFanControlConfig();
            List<Point> points = new List<Point>();

            // The expected points fit PWM drawn as a percentage of 255. Start PWM 51 gives 20;
            // slope 10.2 over 40 to 50 degrees adds 102, i.e. 40, reaching 60; the segment's 5.1
            // over 50 to 70 adds another 40, reaching 100.
            curve.FanConfig.TemperatureLimitValueOfFanOff = 30;
            curve.FanConfig.TemperatureLimitValueOfFanStart = 40;
            curve.FanConfig.TemperatureLimitValueOfFanFullSpeed = 70;
            curve.FanConfig.StartPWM = 51;
            curve.FanConfig.Slope = 10.2f;
            curve.FanConfig.DeltaTemperature = 3;
            curve.ExtraVectorConfigs.Add(new Norrano.EnvironmentControl.Common.CoolingDevice.Fan.FanExtraVectorConfig() { StartLimit = 50, Slope = 5.1f, TemperatureInputSelection = -1, FullLimit = 100 });

            WorkloadTemperaturePairConverter.To(curve, false, ref points);
            Assert.Equal(new[] { new Point(30, 0), new Point(30, 20), new Point(40, 20), new Point(50, 60), new Point(70, 100), new Point(100, 100) }, points);

            // The round trip is checked with SmartFanControlConfig.Equals, so every field it
            // compares, DeltaTemperature 3 and the segment's input -1 included, must come back.
            WorkloadTemperaturePairConverter.To(points, ref back);
            Assert.Equal(curve, back);
        }

        [Fact]
        public void FullSpeedCurveIsDrawnFlatAtFullDutyAndNoCurveDrawsNothing()
        {
            SmartFanControlConfig full = null;
            List<Point> points = new List<Point>();

            // The full-speed profile must start at (0, 0), with every later point at 100 and the
            // last point at x = 100.
            new SmartFanMultiCurveConfigProfileModulator().GetExtremeZeroProfile(false, out full);
            WorkloadTemperaturePairConverter.To(full, false, ref points);

            Assert.Equal(new Point(0, 0), points[0]);
            Assert.All(points.Skip(1), a => Assert.Equal(100, a.Y));
            Assert.Equal(100, points.Last().X);

            // A null curve must empty the list, which still holds the previous points here.
            WorkloadTemperaturePairConverter.To(null, false, ref points);
            Assert.Empty(points);
        }

        [Fact]
        public void TooFewPointsOnlyClearTheSegments()
        {
            SmartFanControlConfig curve = new SmartFanControlConfig();

            curve.FanConfig.StartPWM = 51;
            curve.ExtraVectorConfigs.Add(new Norrano.EnvironmentControl.Common.CoolingDevice.Fan.FanExtraVectorConfig() { StartLimit = 50 });

            // Four points must clear the extra segments and leave the main segment's start PWM of
            // 51 unchanged.
            WorkloadTemperaturePairConverter.To(new List<Point>() { new Point(30, 0), new Point(30, 20), new Point(40, 20), new Point(100, 100) }, ref curve);

            Assert.Empty(curve.ExtraVectorConfigs);
            Assert.Equal(51, curve.FanConfig.StartPWM);
        }

        private static HIDHardwareMonitorData Reading(SensorTypes type, int deviceUuid, float value)
        {
            // The title combines the type and the UUID, for example "Fan <uuid>", so readings of
            // one UUID share a title.
            return new HIDHardwareMonitorData() { Type = type, Title = type + " " + deviceUuid, DeviceUUID = deviceUuid, Value = value };
        }
    }
}
