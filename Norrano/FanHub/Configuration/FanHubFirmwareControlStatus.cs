/*
 * Reads and writes one hub's FirmwareControl DWORD under LocalMachine, at a key path built from
 * the product, device name and device info. Enable writes 1 or 0; IsEnable reads the value and
 * treats a missing value or any exception as off. With watching on, a RegistryWatchTimer polls
 * IsEnable as a "True"/"False" string and hands each change to WatchTimer_StateChanged, which
 * parses it back and raises EnableChanged. Dispose stops that polling.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// The stored "firmware fan control on" flag of a hub: the DWORD FirmwareControl of the hub's
    /// key. SmartFanSensord writes it; a watching reader raises EnableChanged when it changes.
    /// </summary>
    public class FanHubFirmwareControlStatus : IDisposable
    {
        #region Events

        public event EventHandler<FanHubFirmwareControlEnableChangedEventArgs> EnableChanged;

        #endregion

        #region Fields

        private const string REG_NAME_FIRMWARE_CONTROL = "FirmwareControl";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;
        private RegistryWatchTimer m_watchTimer = null;

        #endregion

        #region Constructors

        /// <summary>
        /// With bWatch the stored flag is reread on a timer and EnableChanged raised (on a timer
        /// thread) when it changes.
        /// </summary>
        public FanHubFirmwareControlStatus(string productName, string deviceName, FanHubDeviceInfo info, bool bWatch)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            // Passes no subfolder, unlike FanHubProfileRegister, which passes ProfileGroup<index>.
            this.m_subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName, deviceName, info, null);
            this.DeviceInfo = info;

            if (true == bWatch)
            {
                // The state is written with the invariant culture so that bool.Parse in the
                // handler always reads it back. Because IsEnable swallows errors, a failed read
                // shows up as "False" and can raise a change to false.
                this.m_watchTimer = new RegistryWatchTimer(() => IsEnable().ToString(CultureInfo.InvariantCulture), WatchTimer_StateChanged);
            }
        }

        #endregion

        #region Properties

        public FanHubDeviceInfo DeviceInfo { get; private set; }

        #endregion

        #region Methods

        public bool Enable(bool bEnable)
        {
            bool bRet = false;

            try
            {
                // Any exception is caught and returned as false.
                this.m_registryKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_FIRMWARE_CONTROL, (true == bEnable) ? 1u : 0u);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// False when no flag is stored.
        /// </summary>
        public bool IsEnable()
        {
            bool bRet = false;
            UInt32 value = 0;

            try
            {
                // The existence check means a missing value reports false without going through an
                // exception.
                if (true == this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_FIRMWARE_CONTROL))
                {
                    this.m_registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_FIRMWARE_CONTROL, out value);
                    // Any nonzero DWORD counts as enabled, 2 as well as 1.
                    bRet = (0 != value);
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
            // Clearing the field makes a second Dispose do nothing.
            if (null != this.m_watchTimer)
            {
                this.m_watchTimer.Dispose();
                this.m_watchTimer = null;
            }
        }

        private void WatchTimer_StateChanged(string newState)
        {
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from invoking null.
            EventHandler<FanHubFirmwareControlEnableChangedEventArgs> handler = this.EnableChanged;

            if (null != handler)
            {
                handler(this, new FanHubFirmwareControlEnableChangedEventArgs(bool.Parse(newState)));
            }
        }

        #endregion
    }
}
