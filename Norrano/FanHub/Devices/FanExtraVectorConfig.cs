namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// One extra segment of a hub channel's curve: from StartLimit (degrees Celsius) the duty
    /// rises by Slope PWM units per degree.
    /// </summary>
    public class FanExtraVectorConfig
    {
        #region Properties

        public int StartLimit { get; set; }

        public float Slope { get; set; }

        #endregion
    }
}
