namespace Norrano.Metro.SmartFan.CoolingDevice.Fan
{
    /// <summary>
    /// The Easy page's preset modes. The numbers equal SmartFanLevels'. It lives in this
    /// assembly because the preset curves (SmartFanMultiCurveConfigProfileModulator) take it.
    /// </summary>
    public enum SmartFanBasicModes
    {
        Unknown = 0,

        Standard = 1,

        Turbo = 2,

        Silent = 3,

        Full = 4,

        /// <summary>Applied after the first calibration.</summary>
        Best = 5,

        NoCoolingDevice = 6,
    }
}
