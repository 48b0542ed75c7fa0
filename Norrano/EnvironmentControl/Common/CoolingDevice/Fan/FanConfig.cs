namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// Main segment of a fan curve: below TemperatureLimitValueOfFanOff the fan stops; from there
    /// it runs at StartPWM (0-255), from TemperatureLimitValueOfFanStart it rises by Slope PWM
    /// units per degree, and it runs at full speed from TemperatureLimitValueOfFanFullSpeed.
    /// DeltaTemperature is the tolerance in degrees. FanSpeed is a fixed mode's target RPM (0 = none).
    /// </summary>
    public class FanConfig
    {
        #region Properties

        public byte TemperatureLimitValueOfFanOff { get; set; }

        public byte TemperatureLimitValueOfFanStart { get; set; }

        public byte TemperatureLimitValueOfFanFullSpeed { get; set; }

        public byte StartPWM { get; set; }

        public float Slope { get; set; }

        public byte DeltaTemperature { get; set; }

        public byte TargetZoneBoundary { get; set; }

        public int FanSpeed { get; set; }

        #endregion

        #region Methods

        internal FanConfig Copy()
        {
            return (FanConfig)MemberwiseClone();
        }

        #endregion
    }
}
