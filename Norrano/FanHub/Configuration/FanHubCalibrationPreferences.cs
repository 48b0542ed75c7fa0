using System;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// Timing of the fan calibration sweep, kept as DWORDs under the console's Calibration key;
    /// each value missing there takes its default.
    /// </summary>
    public class FanHubCalibrationPreferences
    {
        #region Fields

        private const string REG_PRODUCT_FOLDER = "SmartFanConsole";
        private const string REG_SUBKEY_FOLDER = "Calibration";

        private const string REG_NAME_HOLD_THRESHOLD_RATE = "HoldThresholdRate";
        private const string REG_NAME_DEFAULT_HOLD_TIME = "DefaultHoldTime";
        private const string REG_NAME_ENHANCEMENT_HOLD_TIME = "EnhancementHoldTime";

        /// <summary>Sweep progress (0-100 %) up to which the default hold applies.</summary>
        private const int VAL_DEFAULT_HOLD_THRESHOLD_RATE = 50;

        /// <summary>Hold per step in ms while the fans still run fast.</summary>
        private const int VAL_DEFAULT_DEFAULT_HOLD_TIME = 3000;

        /// <summary>Longer hold per step in ms for the slow steps, where fans settle slowly.</summary>
        private const int VAL_DEFAULT_ENHANCEMENT_HOLD_TIME = 5000;

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;

        #endregion

        #region Constructors

        public FanHubCalibrationPreferences()
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = RegistryNorranoKeyPath.Get(REG_PRODUCT_FOLDER, true, REG_SUBKEY_FOLDER);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives the hold threshold rate (%) and the default and enhancement hold times (ms).
        /// </summary>
        public void ReadWaitingTime(ref int holdThresholdRate, ref int defaultHoldTime, ref int enhancementHoldTime)
        {
            holdThresholdRate = ReadValue(REG_NAME_HOLD_THRESHOLD_RATE, VAL_DEFAULT_HOLD_THRESHOLD_RATE);
            defaultHoldTime = ReadValue(REG_NAME_DEFAULT_HOLD_TIME, VAL_DEFAULT_DEFAULT_HOLD_TIME);
            enhancementHoldTime = ReadValue(REG_NAME_ENHANCEMENT_HOLD_TIME, VAL_DEFAULT_ENHANCEMENT_HOLD_TIME);
        }

        private int ReadValue(string valueName, int defaultValue)
        {
            int ret = defaultValue;
            UInt32 value = 0;

            try
            {
                if (true == this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_subkey, valueName))
                {
                    this.m_registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, this.m_subkey, valueName, out value);
                    ret = Convert.ToInt32(value);
                }
            }
            catch
            {
                ret = defaultValue;
            }

            return ret;
        }

        #endregion
    }
}
