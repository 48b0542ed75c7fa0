using System;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// The stored profile of one fan: its title, active mode, temperature input, and the curves
    /// of the smart and fixed modes.
    /// </summary>
    public class SmartFanMultiCurveConfig : ICloneable
    {
        #region Properties

        public string Title { get; set; }

        public FanConfigMode Mode { get; set; }

        /// <summary>
        /// Temperature input code (see SmartFanMultiCurveConfigConverter).
        /// </summary>
        public int TemperatureInputSelection { get; set; }

        public SmartFanControlConfig SmartModeConfig { get; set; }

        public SmartFanControlConfig FixedModeConfig { get; set; }

        #endregion

        #region Constructors

        public SmartFanMultiCurveConfig()
        {
            Title = string.Empty;
            Mode = FanConfigMode.SmartMode;
            TemperatureInputSelection = SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(ProductDeviceTypes.FanHub, 0);
            SmartModeConfig = new SmartFanControlConfig();
            FixedModeConfig = new SmartFanControlConfig();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Deep copy.
        /// </summary>
        public object Clone()
        {
            SmartFanMultiCurveConfig ret = (SmartFanMultiCurveConfig)MemberwiseClone();

            ret.SmartModeConfig = (SmartFanControlConfig)SmartModeConfig.Clone();
            ret.FixedModeConfig = (SmartFanControlConfig)FixedModeConfig.Clone();

            return ret;
        }

        #endregion
    }
}
