/*
 * Reads and writes one hub's ProfileGroupSelection DWORD under LocalMachine, at the hub's own key
 * path built from the product, device name and device info. Both methods report failure through
 * their bool result instead of throwing.
 */
using System;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// The index of a hub's selected profile group: the DWORD ProfileGroupSelection of the hub's
    /// key.
    /// </summary>
    public class FanHubProfileGroupSelectionRegister : IDisposable
    {
        #region Fields

        private const string REG_NAME_SELECTION = "ProfileGroupSelection";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;

        #endregion

        #region Constructors

        public FanHubProfileGroupSelectionRegister(string productName, string deviceName, FanHubDeviceInfo info)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName, deviceName, info, null);
        }

        #endregion

        #region Methods

        /// <summary>
        /// False (index untouched) when no selection is stored.
        /// </summary>
        public bool Read(ref uint groupIndex)
        {
            bool bRet = false;
            UInt32 value = 0;

            try
            {
                // Checking existence first turns "nothing stored" into a plain false rather than
                // an exception.
                if (true == this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_SELECTION))
                {
                    this.m_registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_SELECTION, out value);
                    // The caller's index is assigned only after the read returns, so on any
                    // failure it keeps the value passed in.
                    groupIndex = value;
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public bool Write(uint groupIndex)
        {
            bool bRet = false;

            try
            {
                // The index is stored unchecked, so it may name a group that does not exist;
                // readers must cope with that.
                this.m_registryKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_SELECTION, groupIndex);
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
