namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// One extra segment of a fan curve: from StartLimit (degrees Celsius) the duty rises by
    /// Slope PWM units per degree. The last segment carries FullLimit 100.
    /// </summary>
    public class FanExtraVectorConfig
    {
        #region Properties

        public int StartLimit { get; set; }

        public float Slope { get; set; }

        public int TemperatureInputSelection { get; set; }

        public int RangeSelection { get; set; }

        public int FullLimit { get; set; }

        #endregion

        #region Methods

        internal FanExtraVectorConfig Copy()
        {
            return (FanExtraVectorConfig)MemberwiseClone();
        }

        #endregion
    }
}
