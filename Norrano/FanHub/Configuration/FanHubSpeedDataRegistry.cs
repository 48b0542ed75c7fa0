using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// A hub's fan calibration tables (duty % to RPM): one value per fan ("Fan0", ...) holding its
    /// FanSpeedData list as XML, under FanSpeedData.
    /// </summary>
    public class FanHubSpeedDataRegistry : IDisposable
    {
        #region Fields

        private const string REG_SUBKEY_FOLDER = "FanSpeedData";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;

        #endregion

        #region Constructors

        public FanHubSpeedDataRegistry(string productName, string deviceName, FanHubDeviceInfo info)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName, deviceName, info, REG_SUBKEY_FOLDER);
        }

        #endregion

        #region Methods

        public bool IsExist(int fanControlIndex)
        {
            return this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex));
        }

        /// <summary>
        /// True when any fan of the hub has a calibration table.
        /// </summary>
        public bool IsAnyExist()
        {
            bool bRet = false;
            List<string> valueNames = new List<string>();

            if (true == this.m_registryKeyHandle.IsSubkeyExist(RegistryHive.LocalMachine, this.m_subkey))
            {
                this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.m_subkey, ref valueNames);
                bRet = (0 < valueNames.Count);
            }

            return bRet;
        }

        /// <summary>
        /// False (list untouched) when the fan was never calibrated.
        /// </summary>
        public bool Read(int fanControlIndex, ref List<FanSpeedData> datas)
        {
            bool bRet = false;
            List<FanSpeedData> storedDatas = null;

            try
            {
                this.m_registryKeyHandle.ReadXmlValue(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex), out storedDatas);
                datas = storedDatas;
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public bool Write(int fanControlIndex, List<FanSpeedData> datas)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.WriteXmlValue(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex), datas);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Removes the fan's calibration table, so a stale one is not loaded.
        /// </summary>
        public bool Delete(int fanControlIndex)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.DeleteValue(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex));
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Holds no open key; kept for the callers' using pattern.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
