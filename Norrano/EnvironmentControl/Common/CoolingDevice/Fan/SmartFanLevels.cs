namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Preset level of a profile group. The numbers equal SmartFanBasicModes'.
    /// </summary>
    public enum SmartFanLevels
    {
        Unknown = 0,

        /// <summary>The default level (SmartFanBasicModes.Standard).</summary>
        Data = 1,
    }
}
