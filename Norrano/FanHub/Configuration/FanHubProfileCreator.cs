using System;
using System.Globalization;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// Fills a profile group (and the current profile) with the preset curves of a level or
    /// basic mode, and remembers it as the group's DWORD "Level".
    /// </summary>
    public class FanHubProfileCreator : IDisposable
    {
        #region Fields

        private const string REG_NAME_LEVEL = "Level";
        private const string VAL_FAN_TITLE_FORMAT = "Fan {0}";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private FanHubProfileRegisterCurrent m_currentRegister = null;
        private string m_groupSubkey = string.Empty;
        private uint m_fanControlCount = 0;

        #endregion

        #region Constructors

        public FanHubProfileCreator(string productName, string deviceName, FanHubDeviceInfo info, uint groupIndex)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_currentRegister = new FanHubProfileRegisterCurrent(productName, deviceName, info, groupIndex, false);
            this.m_groupSubkey = new FanHubProfileRegister(productName, deviceName, info, groupIndex).Subkey;
            this.m_fanControlCount = info.FanControlCount;
        }

        #endregion

        #region Methods

        public bool Write(SmartFanLevels level)
        {
            return Write((SmartFanBasicModes)level);
        }

        /// <summary>
        /// Gives every fan the mode's smart curve in smart mode. A fan's stored title,
        /// temperature input and fixed curve are kept; a fan without one gets the hub's first
        /// input and the default RPM-fixed curve. False for a mode without a curve.
        /// </summary>
        public bool Write(SmartFanBasicModes mode)
        {
            bool bRet = false;
            SmartFanMultiCurveConfigProfileModulator modulator = new SmartFanMultiCurveConfigProfileModulator();
            SmartFanControlConfig smartModeConfig = null;
            SmartFanControlConfig fixedModeConfig = null;
            SmartFanMultiCurveConfig config = null;

            do
            {
                if (false == modulator.GetProfile(mode, false, out smartModeConfig))
                {
                    break;
                }

                modulator.GetRPMFixedModeProfile(out fixedModeConfig);
                bRet = true;
                for (int i = 0; i < (int)this.m_fanControlCount; i++)
                {
                    config = new SmartFanMultiCurveConfig()
                    {
                        Title = string.Format(CultureInfo.InvariantCulture, VAL_FAN_TITLE_FORMAT, i + 1),
                        TemperatureInputSelection = SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(ProductDeviceTypes.FanHub, 0),
                        FixedModeConfig = (SmartFanControlConfig)fixedModeConfig.Clone()
                    };
                    this.m_currentRegister.Read(i, ref config);
                    config.Mode = FanConfigMode.SmartMode;
                    config.SmartModeConfig = (SmartFanControlConfig)smartModeConfig.Clone();
                    bRet = this.m_currentRegister.Write(i, config) && bRet;
                }

                if (false == bRet)
                {
                    break;
                }

                try
                {
                    this.m_registryKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, this.m_groupSubkey, REG_NAME_LEVEL, (UInt32)mode);
                }
                catch
                {
                    bRet = false;
                }
            } while (false);

            return bRet;
        }

        /// <summary>
        /// The level last written to the group; false (level untouched) when none is stored.
        /// </summary>
        public bool Read(ref SmartFanLevels level)
        {
            bool bRet = false;
            UInt32 value = 0;

            try
            {
                if (true == this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_groupSubkey, REG_NAME_LEVEL))
                {
                    this.m_registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, this.m_groupSubkey, REG_NAME_LEVEL, out value);
                    level = (SmartFanLevels)value;
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public void Dispose()
        {
            this.m_currentRegister.Dispose();
        }

        #endregion
    }
}
