using System.Collections.Generic;

namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// The curve of one hub channel as the hub takes it.
    /// </summary>
    public class FanControlConfig
    {
        #region Properties

        public MainFanConfig MainFanConfig { get; set; }

        public List<FanExtraVectorConfig> ExtraVectorConfigs { get; set; }

        #endregion

        #region Constructors

        public FanControlConfig()
        {
            MainFanConfig = new MainFanConfig();
            ExtraVectorConfigs = new List<FanExtraVectorConfig>();
        }

        #endregion
    }

    /// <summary>
    /// Main segment of a hub channel's curve: below TemperatureLimitValueOfFanOff the fan stops;
    /// from TemperatureLimitValueOfFanStart it runs at StartPWM (0-255) and rises by Slope PWM
    /// units per degree up to full speed at TemperatureLimitValueOfFanFullSpeed. DeltaTemperature
    /// is the tolerance in degrees; TemperatureInputSelection selects the temperature source.
    /// </summary>
    public class MainFanConfig
    {
        #region Properties

        public byte TemperatureLimitValueOfFanOff { get; set; }

        public byte TemperatureLimitValueOfFanStart { get; set; }

        public byte TemperatureLimitValueOfFanFullSpeed { get; set; }

        public int StartPWM { get; set; }

        public float Slope { get; set; }

        public byte DeltaTemperature { get; set; }

        public int TemperatureInputSelection { get; set; }

        #endregion
    }
}
