using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// The current profile of a hub: the curves in use, one XML value per fan under
    /// CurrentProfile, whatever group they came from. Writes go to the current profile and to the
    /// given group; CopyFromGroupIndex loads the group into it. A watching reader raises Changed
    /// when another writer (e.g. the other process) changes it.
    /// </summary>
    public class FanHubProfileRegisterCurrent : IDisposable
    {
        #region Events

        public event EventHandler Changed;

        #endregion

        #region Fields

        private const string REG_SUBKEY_FOLDER = "CurrentProfile";
        private const string REG_NAME_FAN_PREFIX = "Fan";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;
        private FanHubProfileRegister m_groupRegister = null;
        private RegistryWatchTimer m_watchTimer = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the current profile and watches it for changes.
        /// </summary>
        public FanHubProfileRegisterCurrent(string productName, string deviceName, FanHubDeviceInfo info, uint groupIndex)
            : this(productName, deviceName, info, groupIndex, true)
        {
        }

        /// <summary>
        /// With bWatch the current profile is reread on a timer and Changed raised (on a timer
        /// thread) when it differs.
        /// </summary>
        public FanHubProfileRegisterCurrent(string productName, string deviceName, FanHubDeviceInfo info, uint groupIndex, bool bWatch)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName, deviceName, info, REG_SUBKEY_FOLDER);
            this.m_groupRegister = new FanHubProfileRegister(productName, deviceName, info, groupIndex);
            this.DeviceInfo = info;

            if (true == bWatch)
            {
                this.m_watchTimer = new RegistryWatchTimer(ReadState, WatchTimer_StateChanged);
            }
        }

        #endregion

        #region Properties

        public FanHubDeviceInfo DeviceInfo { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// False (config untouched) when the fan has no stored curve or it cannot be read.
        /// </summary>
        public bool Read(int fanControlIndex, ref SmartFanMultiCurveConfig config)
        {
            bool bRet = false;
            SmartFanMultiCurveConfig storedConfig = null;

            try
            {
                this.m_registryKeyHandle.ReadXmlValue(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex), out storedConfig);
                config = storedConfig;
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Stores the fan's curve in the current profile and in the group.
        /// </summary>
        public bool Write(int fanControlIndex, SmartFanMultiCurveConfig config)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.WriteXmlValue(RegistryHive.LocalMachine, this.m_subkey, FanHubProfileRegister.ToValueName(fanControlIndex), config);
                bRet = this.m_groupRegister.Write(fanControlIndex, config);
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// True when the current profile holds any fan's curve.
        /// </summary>
        public bool IsExist()
        {
            return (null != ReadState());
        }

        /// <summary>
        /// Replaces the current profile with the group's curves; false when the group holds none.
        /// </summary>
        public bool CopyFromGroupIndex()
        {
            bool bRet = false;
            List<string> valueNames = new List<string>();
            List<string> fanValueNames = null;
            string value = null;

            try
            {
                do
                {
                    this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.m_groupRegister.Subkey, ref valueNames);
                    fanValueNames = valueNames.FindAll(eachName => eachName.StartsWith(REG_NAME_FAN_PREFIX, StringComparison.Ordinal));
                    if (0 == fanValueNames.Count)
                    {
                        break;
                    }

                    if (true == this.m_registryKeyHandle.IsSubkeyExist(RegistryHive.LocalMachine, this.m_subkey))
                    {
                        this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.m_subkey, ref valueNames);
                        foreach (string eachName in valueNames)
                        {
                            this.m_registryKeyHandle.DeleteValue(RegistryHive.LocalMachine, this.m_subkey, eachName);
                        }
                    }

                    foreach (string eachName in fanValueNames)
                    {
                        this.m_registryKeyHandle.ReadStringValue(RegistryHive.LocalMachine, this.m_groupRegister.Subkey, eachName, out value);
                        this.m_registryKeyHandle.WriteStringValue(RegistryHive.LocalMachine, this.m_subkey, eachName, value);
                    }

                    bRet = true;
                } while (false);
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public void Dispose()
        {
            if (null != this.m_watchTimer)
            {
                this.m_watchTimer.Dispose();
                this.m_watchTimer = null;
            }
        }

        /// <summary>
        /// All fan values of the current profile as one string; null when it holds none.
        /// </summary>
        private string ReadState()
        {
            string ret = null;
            List<string> valueNames = new List<string>();
            StringBuilder state = new StringBuilder();
            string value = null;

            do
            {
                if (false == this.m_registryKeyHandle.IsSubkeyExist(RegistryHive.LocalMachine, this.m_subkey))
                {
                    break;
                }

                this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.m_subkey, ref valueNames);
                if (0 == valueNames.Count)
                {
                    break;
                }

                valueNames.Sort(StringComparer.Ordinal);
                foreach (string eachName in valueNames)
                {
                    this.m_registryKeyHandle.ReadStringValue(RegistryHive.LocalMachine, this.m_subkey, eachName, out value);
                    state.Append(eachName).Append('=').Append(value).Append('\n');
                }

                ret = state.ToString();
            } while (false);

            return ret;
        }

        private void WatchTimer_StateChanged(string newState)
        {
            EventHandler handler = this.Changed;

            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
