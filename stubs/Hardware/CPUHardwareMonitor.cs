// Stands in for the package-temperature registers (MSRs) of Intel and AMD processors: reads the hwmon temperatures of the coretemp and k10temp drivers.
namespace Norrano.HardwareMonitor.Hardware.Processor
{
    /// <summary>
    /// Package temperature of an Intel processor: the coretemp temperature labelled "Package id".
    /// </summary>
    public static class IntelCPUHardwareMonitor
    {
        #region Methods

        public static bool GetPackageTemperature(out float celsius)
        {
            return HwmonFolder.Find("coretemp", "Package id", out celsius);
        }

        #endregion
    }

    /// <summary>
    /// Package temperature of an AMD processor: the first k10temp temperature (Tctl).
    /// </summary>
    public static class AmdCPUHardwareMonitor
    {
        #region Methods

        public static bool GetPackageTemperature(out float celsius)
        {
            return HwmonFolder.Find("k10temp", string.Empty, out celsius);
        }

        #endregion
    }
}
