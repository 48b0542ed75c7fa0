// Stands in for the CPUID reading of the processor's maker: takes the vendor and the package count from /proc/cpuinfo.
using System.Collections.Generic;
using System.IO;

namespace Norrano.Processor
{
    /// <summary>
    /// Processor makers.
    /// </summary>
    public enum ProcessorVendors
    {
        unknown = 0,
        Intel = 1,
        Amd = 2,
    }

    /// <summary>
    /// Tells the processor's maker and how many processor packages the machine holds.
    /// </summary>
    public static class ProcessorInterpretor
    {
        #region Fields

        private const string VAL_CPUINFO_PATH = "/proc/cpuinfo";

        #endregion

        #region Methods

        /// <summary>
        /// Vendor from the "vendor_id" lines (GenuineIntel, AuthenticAMD), count from the distinct
        /// "physical id" lines (1 when there are none). False and unknown when neither maker is found.
        /// </summary>
        public static bool GetProcessorManufacturerByPreparation(out ProcessorVendors vendor, out uint processorCount)
        {
            HashSet<string> physicalIds = new HashSet<string>();

            vendor = ProcessorVendors.unknown;
            processorCount = 0;

            if (!File.Exists(VAL_CPUINFO_PATH))
            {
                return false;
            }

            foreach (string line in File.ReadAllLines(VAL_CPUINFO_PATH))
            {
                string[] pair = line.Split(new char[] { ':' }, 2);

                if (pair.Length < 2)
                {
                    continue;
                }

                switch (pair[0].Trim())
                {
                    case "vendor_id":
                        if (pair[1].Trim() == "GenuineIntel")
                        {
                            vendor = ProcessorVendors.Intel;
                        }
                        else if (pair[1].Trim() == "AuthenticAMD")
                        {
                            vendor = ProcessorVendors.Amd;
                        }
                        break;

                    case "physical id":
                        physicalIds.Add(pair[1].Trim());
                        break;
                }
            }

            if (vendor != ProcessorVendors.unknown)
            {
                processorCount = (uint)((physicalIds.Count > 0) ? physicalIds.Count : 1);
            }

            return vendor != ProcessorVendors.unknown;
        }

        #endregion
    }
}
