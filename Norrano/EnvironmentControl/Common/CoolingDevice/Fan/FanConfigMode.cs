namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Control mode of one fan channel. The numbers equal FanSettingModes' (Smart, Fixed).
    /// </summary>
    public enum FanConfigMode
    {
        /// <summary>No control.</summary>
        Disable = 0,

        /// <summary>The fan follows the smart (temperature) curve.</summary>
        SmartMode = 1,

        /// <summary>The fan runs at a fixed duty / target speed.</summary>
        FixedMode = 2,
    }
}
