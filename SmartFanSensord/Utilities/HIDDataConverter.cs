/*
 * Copies fan-curve settings from the EnvironmentControl multi-curve configuration into a FanHub
 * FanControlConfig. The first To picks fixed-mode or smart-mode settings by Mode and hands them to
 * the second To. The second To copies the main fan fields and the temperature input selection,
 * then rebuilds the extra vector list. Both return false only when the destination is null.
 */
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.FanHub.Devices;

namespace SmartFanSensord.Utilities
{
    public class HIDDataConverter
    {
        /// <summary>
        /// Any Mode other than FixedMode, including values outside the enum's names, falls through
        /// to SmartModeConfig.
        /// </summary>
        public static bool To(SmartFanMultiCurveConfig sourceDatas, ref FanControlConfig destinationData)
        {
            bool bRetVal = false;

            do
            {
                if (null == destinationData)
                {
                    break;
                }

                // The overload clears the list again, so either entry point leaves only the
                // source's extra vectors.
                if (0 < destinationData.ExtraVectorConfigs.Count)
                {
                    destinationData.ExtraVectorConfigs.Clear();
                }

                switch (sourceDatas.Mode)
                {
                    case FanConfigMode.FixedMode:
                        bRetVal = HIDDataConverter.To(sourceDatas.FixedModeConfig, sourceDatas.TemperatureInputSelection, ref destinationData);
                        break;

                    case FanConfigMode.SmartMode:
                    default:
                        bRetVal = HIDDataConverter.To(sourceDatas.SmartModeConfig, sourceDatas.TemperatureInputSelection, ref destinationData);
                        break;
                }
            } while (false);

            return bRetVal;
        }

        /// <summary>
        /// MainFanConfig is updated in place, so the caller's object changes even though the ref
        /// parameter is never reassigned; a null sourceDatas throws NullReferenceException.
        /// </summary>
        public static bool To(SmartFanControlConfig sourceDatas, int sourceTemperatureInputSelection, ref FanControlConfig destinationData)
        {
            bool bRetVal = false;

            do
            {
                if (null == destinationData)
                {
                    break;
                }

                if (0 < destinationData.ExtraVectorConfigs.Count)
                {
                    destinationData.ExtraVectorConfigs.Clear();
                }

                destinationData.MainFanConfig.TemperatureLimitValueOfFanOff = sourceDatas.FanConfig.TemperatureLimitValueOfFanOff;
                destinationData.MainFanConfig.TemperatureLimitValueOfFanStart = sourceDatas.FanConfig.TemperatureLimitValueOfFanStart;
                destinationData.MainFanConfig.TemperatureLimitValueOfFanFullSpeed = sourceDatas.FanConfig.TemperatureLimitValueOfFanFullSpeed;
                destinationData.MainFanConfig.StartPWM = sourceDatas.FanConfig.StartPWM;
                destinationData.MainFanConfig.Slope = sourceDatas.FanConfig.Slope;
                destinationData.MainFanConfig.DeltaTemperature = sourceDatas.FanConfig.DeltaTemperature;
                destinationData.MainFanConfig.TemperatureInputSelection = sourceTemperatureInputSelection;

                // Each source vector becomes a new FanHub vector with only StartLimit and Slope
                // copied, and the source order is kept.
                foreach (Norrano.EnvironmentControl.Common.CoolingDevice.Fan.FanExtraVectorConfig eachData in sourceDatas.ExtraVectorConfigs)
                {
                    Norrano.FanHub.Devices.FanExtraVectorConfig newExtraVectorConfig = new Norrano.FanHub.Devices.FanExtraVectorConfig();
                    newExtraVectorConfig.StartLimit = eachData.StartLimit;
                    newExtraVectorConfig.Slope = eachData.Slope;
                    destinationData.ExtraVectorConfigs.Add(newExtraVectorConfig);
                }

                bRetVal = true;
            } while (false);

            return bRetVal;
        }
    }
}
