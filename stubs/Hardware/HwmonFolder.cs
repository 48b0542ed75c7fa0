// Stands in for the sensor registers of the board's Super I/O chip and of the CPU: reads the temperatures that Linux's hwmon drivers expose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Norrano.HardwareMonitor.Hardware
{
    /// <summary>
    /// One temperature of a hwmon folder: hwmonN/name, tempK_label and tempK_input (millidegrees).
    /// </summary>
    internal class HwmonTemperature
    {
        #region Properties

        public string ChipName { get; set; }

        public string Label { get; set; }

        public float Celsius { get; set; }

        #endregion
    }

    /// <summary>
    /// Reads the hwmon folder named by SMARTFAN_HWMON_DIR (default /sys/class/hwmon) on every call.
    /// </summary>
    internal static class HwmonFolder
    {
        #region Fields

        private const string ENV_HWMON_DIR = "SMARTFAN_HWMON_DIR";
        private const string VAL_DEFAULT_HWMON_DIR = "/sys/class/hwmon";

        #endregion

        #region Methods

        /// <summary>
        /// Every readable temperature, ordered by chip number (hwmonN) and then by input number
        /// (tempK). A missing folder gives an empty list.
        /// </summary>
        public static List<HwmonTemperature> ReadTemperatures()
        {
            List<HwmonTemperature> ret = new List<HwmonTemperature>();
            string rootDirectory = Environment.GetEnvironmentVariable(ENV_HWMON_DIR);

            if (string.IsNullOrEmpty(rootDirectory))
            {
                rootDirectory = VAL_DEFAULT_HWMON_DIR;
            }

            if (!Directory.Exists(rootDirectory))
            {
                return ret;
            }

            foreach (string chipDirectory in Directory.GetFileSystemEntries(rootDirectory, "hwmon*").OrderBy(d => ToNumber(Path.GetFileName(d), "hwmon", "")))
            {
                if (!Directory.Exists(chipDirectory))
                {
                    continue;
                }

                string chipName = ReadLine(Path.Combine(chipDirectory, "name"));

                foreach (string inputFile in Directory.GetFiles(chipDirectory, "temp*_input").OrderBy(f => ToNumber(Path.GetFileName(f), "temp", "_input")))
                {
                    int milliCelsius = 0;

                    if (!int.TryParse(ReadLine(inputFile), out milliCelsius))
                    {
                        continue;
                    }

                    ret.Add(new HwmonTemperature()
                    {
                        ChipName = chipName,
                        Label = ReadLine(inputFile.Substring(0, inputFile.Length - "_input".Length) + "_label"),
                        Celsius = milliCelsius / 1000f
                    });
                }
            }

            return ret;
        }

        /// <summary>
        /// The first temperature of the named chip whose label starts with labelPrefix.
        /// </summary>
        public static bool Find(string chipName, string labelPrefix, out float celsius)
        {
            HwmonTemperature found = ReadTemperatures().FirstOrDefault(t => t.ChipName == chipName && t.Label.StartsWith(labelPrefix, StringComparison.Ordinal));

            celsius = (found != null) ? found.Celsius : 0f;
            return found != null;
        }

        /// <summary>
        /// The file's first line, trimmed; empty when the file is missing or cannot be read
        /// (a sensor that is not ready fails its read).
        /// </summary>
        private static string ReadLine(string path)
        {
            string ret = string.Empty;

            try
            {
                if (File.Exists(path))
                {
                    ret = File.ReadAllText(path).Trim();
                }
            }
            catch (IOException)
            {
            }

            return ret;
        }

        private static int ToNumber(string fileName, string prefix, string suffix)
        {
            int ret = 0;

            int.TryParse(fileName.Substring(prefix.Length, fileName.Length - prefix.Length - suffix.Length), out ret);
            return ret;
        }

        #endregion
    }
}
