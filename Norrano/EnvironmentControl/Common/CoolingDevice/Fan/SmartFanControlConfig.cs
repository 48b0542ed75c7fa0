/*
 * Holds a fan curve as one FanConfig followed by an ordered list of FanExtraVectorConfig segments,
 * and gives it value semantics. Clone copies each part through its Copy method into a new list.
 * Equals compares the fields of the main segment, then the extra segments pair by pair in order.
 * GetHashCode mixes only fields that Equals also compares, so equal curves hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// One fan curve: the main segment and the extra segments after it, in order.
    /// </summary>
    public class SmartFanControlConfig : ICloneable
    {
        #region Properties

        public FanConfig FanConfig { get; set; }

        public List<FanExtraVectorConfig> ExtraVectorConfigs { get; set; }

        #endregion

        #region Constructors

        public SmartFanControlConfig()
        {
            // Both properties start non-null, so Clone, Equals and GetHashCode dereference them
            // unchecked; setting either to null makes those methods throw NullReferenceException.
            FanConfig = new FanConfig();
            ExtraVectorConfigs = new List<FanExtraVectorConfig>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deep copy.
        /// </summary>
        public object Clone()
        {
            SmartFanControlConfig ret = new SmartFanControlConfig();

            ret.FanConfig = FanConfig.Copy();
            // The clone gets its own list of copies, so adding to or editing the clone's segments
            // leaves this curve unchanged.
            ret.ExtraVectorConfigs = ExtraVectorConfigs.Select(a => a.Copy()).ToList();

            return ret;
        }

        /// <summary>
        /// Equal when the main segment and every extra segment hold the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            // A null argument or another type gives null here and therefore false.
            SmartFanControlConfig other = obj as SmartFanControlConfig;

            do
            {
                if (other == null)
                {
                    break;
                }

                if (!FanConfigEquals(FanConfig, other.FanConfig))
                {
                    break;
                }

                // The count check comes first so the loop below never indexes past the end of the
                // other list.
                if (ExtraVectorConfigs.Count != other.ExtraVectorConfigs.Count)
                {
                    break;
                }

                // Starts at true so that two curves with equal main segments and no extra segments
                // compare equal.
                bRet = true;
                for (int i = 0; i < ExtraVectorConfigs.Count; i++)
                {
                    // Pairs are compared by position, so the same segments in a different order
                    // are unequal.
                    if (!ExtraVectorEquals(ExtraVectorConfigs[i], other.ExtraVectorConfigs[i]))
                    {
                        bRet = false;
                        break;
                    }
                }
            } while (false);

            return bRet;
        }

        public override int GetHashCode()
        {
            // The shifts spread three fields apart: off 30, start 40 and PWM 51 give 30 ^ 10240 ^
            // 3342336, xored with the segment count.
            return FanConfig.TemperatureLimitValueOfFanOff ^ (FanConfig.TemperatureLimitValueOfFanStart << 8) ^ (FanConfig.StartPWM << 16) ^ ExtraVectorConfigs.Count;
        }

        private static bool FanConfigEquals(FanConfig a, FanConfig b)
        {
            // Every field, Slope included, is compared exactly with ==, with no tolerance.
            return a.TemperatureLimitValueOfFanOff == b.TemperatureLimitValueOfFanOff
                && a.TemperatureLimitValueOfFanStart == b.TemperatureLimitValueOfFanStart
                && a.TemperatureLimitValueOfFanFullSpeed == b.TemperatureLimitValueOfFanFullSpeed
                && a.StartPWM == b.StartPWM
                && a.Slope == b.Slope
                && a.DeltaTemperature == b.DeltaTemperature
                && a.TargetZoneBoundary == b.TargetZoneBoundary
                && a.FanSpeed == b.FanSpeed;
        }

        private static bool ExtraVectorEquals(FanExtraVectorConfig a, FanExtraVectorConfig b)
        {
            return a.StartLimit == b.StartLimit
                && a.Slope == b.Slope
                && a.TemperatureInputSelection == b.TemperatureInputSelection
                && a.RangeSelection == b.RangeSelection
                && a.FullLimit == b.FullLimit;
        }

        #endregion
    }
}
