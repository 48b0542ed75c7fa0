namespace Norrano.Metro.SmartFan.Controls.Fan
{
    /// <summary>
    /// The Advanced page's Smart / Fixed switch. The numbers equal FanConfigMode's (SmartMode,
    /// FixedMode), as the page casts between the two.
    /// </summary>
    public enum FanSettingModes
    {
        Unknown = 0,
        Smart = 1,
        Fixed = 2
    }
}
