using System;
using System.Collections.Generic;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Copies fan curves and reads their nodes.
    /// </summary>
    public static class SmartFanControlConfigConverter
    {
        #region Methods

        /// <summary>
        /// Copies the source curve into the existing destination object; its extra segments take
        /// the given temperature input selection.
        /// </summary>
        public static bool Copy(SmartFanControlConfig source, int temperatureInputSelection, ref SmartFanControlConfig destination)
        {
            bool bRet = false;
            SmartFanControlConfig sourceCopy = null;

            do
            {
                if (source == null || destination == null)
                {
                    break;
                }

                sourceCopy = (SmartFanControlConfig)source.Clone();
                destination.FanConfig = sourceCopy.FanConfig;
                destination.ExtraVectorConfigs.Clear();
                foreach (FanExtraVectorConfig extraVectorConfig in sourceCopy.ExtraVectorConfigs)
                {
                    extraVectorConfig.TemperatureInputSelection = temperatureInputSelection;
                    destination.ExtraVectorConfigs.Add(extraVectorConfig);
                }

                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// Fills temperature (degrees Celsius) to PWM (0-255) nodes in rising temperature: the
        /// fan-start point at StartPWM, then each extra segment's start with the PWM the curve
        /// reaches there.
        /// </summary>
        public static bool GetStartPWMs(SmartFanControlConfig source, ref Dictionary<int, int> temperatureToPwms)
        {
            bool bRet = false;
            double pwm = 0;
            double slope = 0;
            int previousTemperature = 0;

            do
            {
                if (source == null || temperatureToPwms == null)
                {
                    break;
                }

                temperatureToPwms.Clear();

                pwm = source.FanConfig.StartPWM;
                slope = source.FanConfig.Slope;
                previousTemperature = source.FanConfig.TemperatureLimitValueOfFanStart;
                temperatureToPwms[previousTemperature] = (int)pwm;

                foreach (FanExtraVectorConfig extraVectorConfig in source.ExtraVectorConfigs)
                {
                    pwm = Math.Min(0xFF, pwm + (slope * (extraVectorConfig.StartLimit - previousTemperature)));
                    temperatureToPwms[extraVectorConfig.StartLimit] = (int)Math.Round(pwm);
                    slope = extraVectorConfig.Slope;
                    previousTemperature = extraVectorConfig.StartLimit;
                }

                bRet = true;
            } while (false);

            return bRet;
        }

        #endregion
    }
}
