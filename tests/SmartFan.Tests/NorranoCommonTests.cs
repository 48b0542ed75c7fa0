/*
 * Checks the shared conversion and preset helpers with no device or registry. It covers
 * temperature-input selections round-tripping their device type, the five preset curves and their
 * ordering, the end points of the duty conversions, and speed interpolation and the lower limit in
 * a calibration table.
 */
using System.Collections.Generic;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using Xunit;

namespace SmartFan.Tests
{
    public class NorranoCommonTests
    {
        [Theory]
        [InlineData(ProductDeviceTypes.Motherboard)]
        [InlineData(ProductDeviceTypes.FanHub)]
        [InlineData(ProductDeviceTypes.DigitalIO)]
        public void TemperatureInputSelection_RoundTripsDeviceType(ProductDeviceTypes deviceType)
        {
            // Indices 0, 5 and 63 are each encoded together with the device type. Decoding must
            // give back the same type whatever the index.
            foreach (int index in new[] { 0, 5, 63 })
            {
                int selection = SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(deviceType, index);
                Assert.Equal(deviceType, SmartFanMultiCurveConfigConverter.ToProductDeviceType(selection));
            }
            // A negative selection decodes as no device.
            Assert.Equal(ProductDeviceTypes.None, SmartFanMultiCurveConfigConverter.ToProductDeviceType(-1));
        }

        [Fact]
        public void Presets_DifferByLevel_AndRiseWithTemperature()
        {
            var modulator = new SmartFanMultiCurveConfigProfileModulator();
            var modes = new[] { SmartFanBasicModes.Silent, SmartFanBasicModes.Standard, SmartFanBasicModes.Best, SmartFanBasicModes.Turbo, SmartFanBasicModes.Full };
            var profiles = new List<SmartFanControlConfig>();
            foreach (var mode in modes)
            {
                Assert.True(modulator.GetProfile(mode, false, out SmartFanControlConfig profile));
                // Each level must give a curve unequal to every curve already collected.
                Assert.DoesNotContain(profile, profiles);
                profiles.Add(profile);
            }
            Assert.False(modulator.GetProfile(SmartFanBasicModes.NoCoolingDevice, false, out _));

            // Each curve but Full rises from its start to full speed.
            foreach (var profile in profiles.GetRange(0, 4))
            {
                FanConfig c = profile.FanConfig;
                Assert.True(c.TemperatureLimitValueOfFanOff <= c.TemperatureLimitValueOfFanStart);
                Assert.True(c.TemperatureLimitValueOfFanStart < c.TemperatureLimitValueOfFanFullSpeed);
                Assert.True(c.Slope > 0);
                // StartPWM plus the slope across the span from the start temperature to the
                // full-speed temperature must land between 250 and 256, which is the 255 top of
                // the raw duty range.
                Assert.InRange(c.StartPWM + (c.Slope * (c.TemperatureLimitValueOfFanFullSpeed - c.TemperatureLimitValueOfFanStart)), 250f, 256f);
            }
            // At 50 degrees a louder level runs faster.
            Assert.True(DutyAt(profiles[0], 50) < DutyAt(profiles[1], 50));
            // profiles[0], [1] and [3] are Silent, Standard and Turbo.
            Assert.True(DutyAt(profiles[1], 50) < DutyAt(profiles[3], 50));

            modulator.GetExtremeZeroProfile(false, out SmartFanControlConfig extremeZero);
            // The Full level's curve is the same as the extreme-zero profile.
            Assert.Equal(extremeZero, profiles[4]);
        }

        /// <summary>
        /// Computes the curve's straight-line duty at a temperature, with no clamping at the off or
        /// full-speed limits. For example, StartPWM 100, Slope 5 and a start temperature of 40 give
        /// 150 at 50 degrees.
        /// </summary>
        private static float DutyAt(SmartFanControlConfig profile, int temperature)
        {
            FanConfig c = profile.FanConfig;
            return c.StartPWM + (c.Slope * (temperature - c.TemperatureLimitValueOfFanStart));
        }

        [Fact]
        public void DutyCycleConversions_AtTheirEnds()
        {
            // ToPwm takes the full-scale value and a percentage, so 0 % maps to 0 and 100 % to
            // 255. ToPercetage goes the other way, with 0xFF as full scale.
            Assert.Equal(0f, SmartFanDutyCycleConverter.ToPwm(255f, 0f));
            Assert.Equal(255f, SmartFanDutyCycleConverter.ToPwm(255f, 100f));
            Assert.Equal(0f, SmartFanDutyCycleConverter.ToPercetage(0xFF, 0));
            Assert.Equal(100f, SmartFanDutyCycleConverter.ToPercetage(0xFF, 255));
        }

        [Fact]
        public void CalibrationTable_RangeAndLowerLimit()
        {
            var table = new FanSpeedDataCollection();
            // Rows run from 100 % down to 0 % at 20 RPM per percent down to 30 % (600 RPM), and
            // are zero below that.
            foreach (var row in new[] { (100, 2000f), (90, 1800f), (80, 1600f), (70, 1400f), (60, 1200f), (50, 1000f), (40, 800f), (30, 600f), (20, 0f), (10, 0f), (0, 0f) })
            {
                table.Add(new FanSpeedData() { PwmPercetage = row.Item1, RPM = row.Item2 });
            }

            // PWM 140 is about 54.9 %: between the 60 % and 50 % rows.
            Assert.True(FanSpeedDataParser.GetRange(140, table, out int fanSpeed, out int maxIndex, out int minIndex));
            Assert.Equal(4, maxIndex);
            Assert.Equal(5, minIndex);
            // 140 / 255 is 54.9 %, which is 4.9 points above the 50 % row. Interpolating gives
            // 1000 + 0.49 × 200 = 1098.
            Assert.Equal(1098, fanSpeed);

            // Full PWM lands on the top row.
            FanSpeedDataParser.GetRange(255, table, out fanSpeed, out maxIndex, out minIndex);
            // At 255, both indices point at the 100 % row and no interpolation takes place.
            Assert.Equal(0, maxIndex);
            Assert.Equal(0, minIndex);
            Assert.Equal(2000, fanSpeed);

            Assert.True(FanSpeedDataParser.GetLowerLimitFanSpeed(table, out int minFanSpeed));
            // The lower limit is the smallest non-zero RPM, 600 at 30 %; the zero rows below it
            // are ignored.
            Assert.Equal(600, minFanSpeed);

            Assert.False(FanSpeedDataParser.GetRange(140, new FanSpeedDataCollection(), out _, out maxIndex, out _));
            // An empty table fails the lookup and reports -1 as the upper index.
            Assert.Equal(-1, maxIndex);
        }
    }
}
