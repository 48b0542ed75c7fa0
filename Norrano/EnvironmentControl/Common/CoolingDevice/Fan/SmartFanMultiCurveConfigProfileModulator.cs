using System;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// The preset fan curves: one smart curve per basic mode (and level), the full-speed
    /// ("extreme zero") curve, and the RPM-fixed curve that holds one PWM value.
    /// </summary>
    public class SmartFanMultiCurveConfigProfileModulator
    {
        #region Fields

        private const byte VAL_DELTA_TEMPERATURE = 3;
        private const byte VAL_FIXED_MODE_FULL_SPEED_TEMPERATURE = 100;
        private const int VAL_DEFAULT_FIXED_PWM = 0x80;

        #endregion

        #region Methods

        /// <summary>
        /// The smart curve of a basic mode; null (and false) for a mode without one. The processor
        /// fan uses the same curves.
        /// </summary>
        public bool GetProfile(SmartFanBasicModes mode, bool bProcessorFanControl, out SmartFanControlConfig profile)
        {
            profile = null;

            switch (mode)
            {
                case SmartFanBasicModes.Standard:
                    profile = CreateProfile(30, 40, 70, 30);
                    break;
                case SmartFanBasicModes.Turbo:
                    profile = CreateProfile(25, 30, 60, 50);
                    break;
                case SmartFanBasicModes.Silent:
                    profile = CreateProfile(35, 45, 80, 20);
                    break;
                case SmartFanBasicModes.Best:
                    profile = CreateProfile(30, 40, 75, 25);
                    break;
                case SmartFanBasicModes.Full:
                    GetExtremeZeroProfile(bProcessorFanControl, out profile);
                    break;
            }

            return profile != null;
        }

        /// <summary>
        /// The full-speed curve: every limit at 0 degrees, so the fan always runs at full PWM.
        /// </summary>
        public bool GetExtremeZeroProfile(bool bProcessorFanControl, out SmartFanControlConfig profile)
        {
            profile = new SmartFanControlConfig();
            profile.FanConfig.StartPWM = 0xFF;
            profile.FanConfig.DeltaTemperature = VAL_DELTA_TEMPERATURE;

            return true;
        }

        /// <summary>
        /// The RPM-fixed curve at the default PWM.
        /// </summary>
        public bool GetRPMFixedModeProfile(out SmartFanControlConfig profile)
        {
            return GetRPMFixedModeProfile(VAL_DEFAULT_FIXED_PWM, out profile);
        }

        /// <summary>
        /// The RPM-fixed curve: the fan holds 'pwm' (0-255) at any temperature below 100 degrees.
        /// </summary>
        public bool GetRPMFixedModeProfile(int pwm, out SmartFanControlConfig profile)
        {
            profile = new SmartFanControlConfig();
            profile.FanConfig.StartPWM = (byte)Math.Max(0, Math.Min(0xFF, pwm));
            profile.FanConfig.TemperatureLimitValueOfFanFullSpeed = VAL_FIXED_MODE_FULL_SPEED_TEMPERATURE;
            profile.FanConfig.DeltaTemperature = VAL_DELTA_TEMPERATURE;

            return true;
        }

        /// <summary>
        /// A curve that stops below 'fanOff', runs at 'startPercetage' from there and rises in a
        /// straight line from 'fanStart' to full speed at 'fanFullSpeed'.
        /// </summary>
        private static SmartFanControlConfig CreateProfile(byte fanOff, byte fanStart, byte fanFullSpeed, float startPercetage)
        {
            SmartFanControlConfig ret = new SmartFanControlConfig();
            byte startPwm = (byte)Math.Round(SmartFanDutyCycleConverter.ToPwm(0xFF, startPercetage));

            ret.FanConfig.TemperatureLimitValueOfFanOff = fanOff;
            ret.FanConfig.TemperatureLimitValueOfFanStart = fanStart;
            ret.FanConfig.TemperatureLimitValueOfFanFullSpeed = fanFullSpeed;
            ret.FanConfig.StartPWM = startPwm;
            ret.FanConfig.Slope = (float)Math.Round((0xFF - startPwm) / (double)(fanFullSpeed - fanStart), 2, MidpointRounding.AwayFromZero);
            ret.FanConfig.DeltaTemperature = VAL_DELTA_TEMPERATURE;

            return ret;
        }

        #endregion
    }
}
