namespace Norrano.EnvironmentControl.Common.HardwareMonitor
{
    /// <summary>
    /// Kinds of sensor readings.
    /// </summary>
    public enum SensorTypes
    {
        /// <summary>Temperature in degrees Celsius.</summary>
        Temperature = 0,

        /// <summary>Fan speed (tachometer) in RPM.</summary>
        Fan = 1,

        /// <summary>CPU package temperature.</summary>
        CPU = 2,
    }
}
