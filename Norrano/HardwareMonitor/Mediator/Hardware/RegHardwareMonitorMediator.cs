using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.HardwareMonitor.Hardware;
using Norrano.WinRegistry;

namespace Norrano.HardwareMonitor.Mediator.Hardware
{
    /// <summary>
    /// Registry channel for one hardware's readings between the program that reads the sensors
    /// (the source, e.g. SmartFanSensord) and its users: the source publishes the readings as XML
    /// (value "Data") and the users set their bits in the DWORD "UseFlag", both under
    /// SOFTWARE\Norrano\&lt;source&gt;\HardwareMonitorMediator\&lt;hardware&gt; of LocalMachine.
    /// </summary>
    public abstract class RegHardwareMonitorMediator
    {
        #region Events

        /// <summary>
        /// Raised (on a timer thread) when newly published readings are found; the channel is
        /// watched from the first subscription on.
        /// </summary>
        public event EventHandler<HardwareMonitoredDataAvailableEventArgs> DataAvailable
        {
            add
            {
                lock (this.m_locker)
                {
                    this.m_dataAvailable += value;
                    if (null == this.m_watchTimer)
                    {
                        this.m_watchTimer = new RegistryWatchTimer(ReadState, WatchTimer_StateChanged);
                    }
                }
            }

            remove
            {
                lock (this.m_locker)
                {
                    this.m_dataAvailable -= value;
                }
            }
        }

        #endregion

        #region Fields

        private const string REG_SUBKEY_FOLDER = "HardwareMonitorMediator";
        private const string REG_NAME_DATA = "Data";
        private const string REG_NAME_USE_FLAG = "UseFlag";

        private readonly object m_locker = new object();
        private EventHandler<HardwareMonitoredDataAvailableEventArgs> m_dataAvailable = null;
        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;
        private RegistryWatchTimer m_watchTimer = null;

        #endregion

        #region Constructors

        protected RegHardwareMonitorMediator(string sourceName, string hardwareName)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = RegistryNorranoKeyPath.Get(sourceName, true, REG_SUBKEY_FOLDER + "\\" + hardwareName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the list's content with the last published readings; false when none are
        /// published.
        /// </summary>
        public bool Read(ref List<HardwareMonitoredData> datas)
        {
            bool bRet = false;
            List<HardwareMonitoredData> storedDatas = null;

            try
            {
                this.m_registryKeyHandle.ReadXmlValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_DATA, out storedDatas);
                datas.Clear();
                datas.AddRange(storedDatas);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Publishes the readings for the users.
        /// </summary>
        public bool Write(List<HardwareMonitoredData> datas)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.WriteXmlValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_DATA, datas);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Gives the stored use flag; None and false when none is stored.
        /// </summary>
        public bool ReadUseFlag(out HardwareMonitorUseFlags useFlag)
        {
            bool bRet = false;
            UInt32 value = 0;

            useFlag = HardwareMonitorUseFlags.None;
            try
            {
                if (true == this.m_registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_USE_FLAG))
                {
                    this.m_registryKeyHandle.ReadDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_USE_FLAG, out value);
                    useFlag = (HardwareMonitorUseFlags)value;
                    bRet = true;
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public bool WriteUseFlag(HardwareMonitorUseFlags useFlag)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.WriteDwordValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_USE_FLAG, (UInt32)useFlag);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        private string ReadState()
        {
            string ret = null;

            this.m_registryKeyHandle.ReadStringValue(RegistryHive.LocalMachine, this.m_subkey, REG_NAME_DATA, out ret);

            return ret;
        }

        private void WatchTimer_StateChanged(string newState)
        {
            EventHandler<HardwareMonitoredDataAvailableEventArgs> handler = this.m_dataAvailable;
            List<HardwareMonitoredData> newDatas = new List<HardwareMonitoredData>();

            // Removed readings (null) are not news.
            if ((null != handler) && (null != newState) && (true == Read(ref newDatas)))
            {
                handler(this, new HardwareMonitoredDataAvailableEventArgs(newDatas));
            }
        }

        #endregion
    }
}
