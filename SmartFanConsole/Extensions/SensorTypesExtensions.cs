using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace SmartFanConsole.Extensions
{
    /// <summary>
    /// Questions asked of a reading's sensor type.
    /// </summary>
    public static class SensorTypesExtensions
    {
        /// <summary>
        /// True for a fan's speed reading.
        /// </summary>
        public static bool IsFan(this SensorTypes sensorType)
        {
            return sensorType == SensorTypes.Fan;
        }
    }
}
