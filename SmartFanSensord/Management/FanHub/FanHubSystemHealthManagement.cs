/*
 * Manages the connected fan hub controllers. It lists the hubs from FanHubDeviceManagement and
 * gives each one a profile reader for its saved group; when no group is saved, it first creates a
 * default profile. It then writes the firmware-control flag and the stored fan curves to each hub,
 * and WriteData later sends external temperatures to the hubs. Hub i is linked to its reader by
 * passing i as the sequence index to FanHubDeviceInfoConverter.To and finding the reader by that
 * index through FanHubProfileFinder. After Initialize, and after any reader raises Changed, a 500
 * ms timer checks which external temperature sources the profiles use and raises the Begin or End
 * hardware monitor request event. m_publicLocker guards the two lists.
 */
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.HardwareMonitor.Hardware;
using SmartFanSensord.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace SmartFanSensord.Management.FanHub
{
    public class FanHubSystemHealthManagement : IDisposable
    {
        /// <summary>
        /// Held by Initialize, ReInitialize, IsDeviceExist, IsDeviceCountChanged, WriteData,
        /// Dispose and the timer's profile scan. IsNeedEnableFirmwareControl, EnableFirmwareControl
        /// and RefreshFirmwareControlFlag read the device list without taking it.
        /// </summary>
        object m_publicLocker;
        /// <summary>
        /// Hubs in the order the device manager returns them. A hub's position in this list is the
        /// sequence index that its FanHubDeviceInfo is built from and that its reader is looked up
        /// by.
        /// </summary>
        List<IFanControlHubBase> m_fanControlHubDevices;
        /// <summary>
        /// Holds one reader per hub that has a saved group selection, so it can be shorter than the
        /// device list, and positions in the two lists need not match. Readers are created,
        /// subscribed to and disposed only by this class.
        /// </summary>
        List<FanHubProfileRegisterCurrent> m_fanHubProfileRegisterReaders;

        /// <summary>
        /// No hardware is touched here; the lists stay empty until Initialize fills them.
        /// </summary>
        public FanHubSystemHealthManagement()
        {
            HardwareMonitorRequestStatus = false;
            IsDisposed = false;
            m_publicLocker = new object();
            m_fanControlHubDevices = new List<IFanControlHubBase>();
            m_fanHubProfileRegisterReaders = new List<FanHubProfileRegisterCurrent>();
        }

        /// <summary>
        /// Carries the combined set of external temperature sources that the current profiles need.
        /// It is raised on each profile scan that finds such a source, even when a request is
        /// already active.
        /// </summary>
        public event EventHandler<BeginHardwareMonitorRequestEventArgs> BeginHardwareMonitorRequest;

        /// <summary>
        /// A handler can set ReturnUseFlag on the arguments to report that hardware monitoring is
        /// still in use. OnEndHardwareMonitorRequest reads that flag back.
        /// </summary>
        public event EventHandler<EndHardwareMonitorRequestEventArgs> EndHardwareMonitorRequest;

        /// <summary>
        /// Set to true when Begin is raised. After End is raised, it stays true only if the handler
        /// left ReturnUseFlag at something other than None.
        /// </summary>
        public bool HardwareMonitorRequestStatus { get; private set; }

        /// <summary>
        /// Set by Dispose(bool) and set back to false by ReInitialize, so the same instance can be
        /// initialized again after disposal.
        /// </summary>
        public bool IsDisposed { get; protected set; }
 
        /// <summary>
        /// 初始化
        /// </summary>
        public bool Initialize()
        {
            // Returns true when readers already exist, when no hub is found, or after setup. It
            // returns false if enumeration fails, which RetrieveFanHubDevice reports only for a
            // null list, or if FanHubDeviceSetupByMemberVariables returns false, which it does
            // only for an empty device list.
            bool ret = false;

            // A second call while readers exist does nothing and does not start another timer. If
            // no hub got a reader, Count stays 0 and the next call enumerates the hubs again.
            if (m_fanHubProfileRegisterReaders.Count > 0)
            {
                ret = true;
                return ret;
            }

            lock (m_publicLocker)
            {
                // Clears the cached list and refills it from the device manager, so any hubs seen
                // earlier are replaced.
                ret = RetrieveFanHubDevice(ref m_fanControlHubDevices);
                if (!ret)
                {
                    return ret;
                }

                // With no hubs connected, no timer starts and no monitor event is raised.
                if (m_fanControlHubDevices.Count == 0)
                {
                    ret = true;
                    return ret;
                }

                // Each hub is initialized before its properties are read into FanHubDeviceInfo
                // below.
                for (int i = 0; i < m_fanControlHubDevices.Count; i++)
                {
                    if (!m_fanControlHubDevices[i].IsInitialized)
                    {
                        m_fanControlHubDevices[i].Initialize();
                    }
                }

                for (int i = 0; i < m_fanControlHubDevices.Count; i++)
                {
                    FanHubDeviceInfo sourceFanHubDeviceInfo = null;
                    FanHubProfileRegisterCurrent wCurrentFanHubProfileReader = null;
                    // The loop index i becomes the sequence index inside the produced info, and
                    // the reader created from that info is found by this value later. The
                    // converter's static ProductName and DeviceName are passed alongside the info
                    // wherever registers are opened.
                    FanHubDeviceInfoConverter.To((uint)i, m_fanControlHubDevices[i].Vendor, m_fanControlHubDevices[i].ProductID, (uint)m_fanControlHubDevices[i].FanControlCount, (uint)m_fanControlHubDevices[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                    if (sourceFanHubDeviceInfo == null)
                    {
                        continue;
                    }                 

                    // With no saved group selection, a default profile is created and the lookup
                    // is tried again. If it still fails, the hub gets no reader.
                    ret = RetrieveFanHubProfileReader(sourceFanHubDeviceInfo, out wCurrentFanHubProfileReader);
                    if (!ret)
                    {
                        // The return value of CreateProfiles4FanHub is ignored; the second lookup
                        // decides whether the hub gets a reader.
                        CreateProfiles4FanHub(sourceFanHubDeviceInfo);
                        RetrieveFanHubProfileReader(sourceFanHubDeviceInfo, out wCurrentFanHubProfileReader);
                    }

                    if (wCurrentFanHubProfileReader != null)
                    {
                        m_fanHubProfileRegisterReaders.Add(wCurrentFanHubProfileReader);
                    }
                }

                // Firmware setup finds each hub's reader by the hub's sequence index, so a hub
                // without a reader keeps its current curves.
                ret = FanHubDeviceSetupByMemberVariables();

                // The first profile scan runs about 500 ms later on a timer thread, not inside
                // this call.
                BeginCheckProfileTimer();
            }

            return ret;
        }

        public bool ReInitialize()
        {
            // Ends any active monitor request before the readers are disposed, so the owner is
            // told to stop before the profiles disappear. The lock is released before Initialize,
            // which takes it again.
            lock (m_publicLocker)
            {
                if (m_fanHubProfileRegisterReaders.Count > 0)
                {
                    if (HardwareMonitorRequestStatus)
                    {
                        OnEndHardwareMonitorRequest();
                    }

                    foreach (var reader in m_fanHubProfileRegisterReaders)
                    {
                        reader.Dispose();
                    }

                    m_fanHubProfileRegisterReaders.Clear();
                    // The device list is cleared only when readers existed. Otherwise it is left
                    // as is, and Initialize's RetrieveFanHubDevice clears it anyway.
                    if (m_fanControlHubDevices.Count > 0)
                    {
                        m_fanControlHubDevices.Clear();
                    }
                }
                IsDisposed = false;
            }
            return Initialize();
        }

        public bool IsDeviceExist()
        {
            bool ret = false;
            // Asks the device manager directly, so the answer can differ from the cached device
            // list until ReInitialize runs.
            lock (m_publicLocker)
            {
                ret = FanHubDeviceManagement.Instance.IsAnyDeviceConnect();
            }
            return ret;
        }

        public bool IsDeviceCountChanged()
        {
            // The counts are discarded; only the changed flag is returned.
            int pOriginalDeviceCount = 0;
            int pNewDeviceCount = 0;
            return IsDeviceCountChanged(out pOriginalDeviceCount, out pNewDeviceCount);
        }

        public bool IsDeviceCountChanged(out int pOriginalDeviceCount, out int pNewDeviceCount)
        {
            // Compares a fresh enumeration with the cached list by count alone. For example,
            // cached 2 and now 3 gives true with outs 2 and 3, while swapping one hub for another
            // leaves both at 2 and gives false. If enumeration fails, the result is false, but
            // both counts are still reported.
            bool ret = false;

            List<IFanControlHubBase> current = new List<IFanControlHubBase>();
            pOriginalDeviceCount = 0;
            pNewDeviceCount = 0;
            lock (m_publicLocker)
            {
                if (RetrieveFanHubDevice(ref current))
                {
                    ret = current.Count != m_fanControlHubDevices.Count;
                }                

                pOriginalDeviceCount = m_fanControlHubDevices.Count;
                pNewDeviceCount = current.Count;
            }
            return ret;
        }

        public bool IsNeedEnableFirmwareControl()
        {
            // Returns true at the first hub that lacks the BuiltInSensor flag and has firmware fan
            // control off. Hubs whose GetInfo fails are skipped, and an empty device list gives
            // false. For example, hubs with (flag, on) and (no flag, off) give true at the second
            // hub.
            bool ret = false;

            int size = 0;

            if (m_fanControlHubDevices.Count == 0)
            {
                return ret;
            }

            size = m_fanControlHubDevices.Count;
            for (int i = 0; i < size; i++)
            {
                FanHubFirmwareInfo info = null;
                if (m_fanControlHubDevices[i].GetInfo(ref info))
                {
                    if (!info.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.BuiltInSensor))
                    {
                        if (!info.FanControlStatus)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        public bool EnableFirmwareControl()
        {
            // Applies one rule per hub: firmware control is on when the BuiltInSensor flag is
            // absent and off when it is present. A hub is sent Enable only when its state differs
            // from the rule, but the stored FanHubFirmwareControlStatus is always written to match
            // the rule. The method returns false if any GetInfo or Enable fails, and it still goes
            // on to the remaining hubs.
            bool ret = false;
            bool isError = false;
            int size = 0;

            if (m_fanControlHubDevices.Count == 0)
            {
                return ret;
            }

            FanHubDeviceInfo sourceFanHubDeviceInfo = null;
            FanHubFirmwareControlStatus wFanHubFirmwareControlStatus = null;

            size = m_fanControlHubDevices.Count;
            for (int i = 0; i < size; i++)
            {
                FanHubFirmwareInfo info = null;
                if (!m_fanControlHubDevices[i].GetInfo(ref info))
                {
                    isError = true;
                    continue;
                }

                if (info == null)
                {
                    isError = true;
                    continue;
                }

                FanHubDeviceInfoConverter.To((uint)i, m_fanControlHubDevices[i].Vendor, m_fanControlHubDevices[i].ProductID, (uint)m_fanControlHubDevices[i].FanControlCount, (uint)m_fanControlHubDevices[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                // A hub whose info cannot be converted is skipped without being counted as an
                // error.
                if (sourceFanHubDeviceInfo == null)
                {
                    continue;
                }

                wFanHubFirmwareControlStatus = new FanHubFirmwareControlStatus(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, false);
                if (!info.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.BuiltInSensor))
                {
                    // 開啟
                    if (!info.FanControlStatus)
                    {
                        if (!m_fanControlHubDevices[i].Enable(true))
                        {
                            isError = true;
                        }
                        // Waits 100 ms between the device command and the stored flag write. Each
                        // toggled hub adds this delay to the call.
                        Thread.Sleep(100);
                        wFanHubFirmwareControlStatus.Enable(true);
                    }
                    else
                    {
                        wFanHubFirmwareControlStatus.Enable(true);
                    }
                }
                else
                {
                    // 關閉
                    if (info.FanControlStatus)
                    {
                        if (!m_fanControlHubDevices[i].Enable(false))
                        {
                            isError = true;
                        }
                        Thread.Sleep(100);

                        wFanHubFirmwareControlStatus.Enable(false);
                    }
                    else
                    {
                        wFanHubFirmwareControlStatus.Enable(false);
                    }
                }

                // The status object is created and disposed within one hub's iteration and is not
                // kept between iterations.
                wFanHubFirmwareControlStatus.Dispose();
            }

            ret = !isError;

            return ret;
        }

        public bool RefreshFirmwareControlFlag()
        {
            // Only the stored firmware-control flag is updated here; no Enable command is sent to
            // any hub. The stored flag is turned on whenever the BuiltInSensor flag is absent and
            // it is off. It is turned off only when the BuiltInSensor flag is present, control is
            // on and the stored flag is on. The flag is present with control off is left
            // untouched. The result is true whenever the device list is non-empty.
            bool ret = false;
            FanHubDeviceInfo sourceFanHubDeviceInfo = null;
            FanHubFirmwareControlStatus wFanHubFirmwareControlStatus = null;
            
            bool status = false;

            if (m_fanControlHubDevices.Count == 0)
            {
                return ret;
            }

            if (m_fanControlHubDevices.Count != m_fanControlHubDevices.Count)
            {
                return ret;
            }

            for (int i = 0; i < m_fanControlHubDevices.Count; i++)
            {
                FanHubFirmwareInfo info = null;
                if (!m_fanControlHubDevices[i].GetInfo(ref info))
                {
                    // When Error, 很有可能是因為讀取精靈造成, 我們可以忽略
                    continue;
                }

                FanHubDeviceInfoConverter.To((uint)i, m_fanControlHubDevices[i].Vendor, m_fanControlHubDevices[i].ProductID, (uint)m_fanControlHubDevices[i].FanControlCount, (uint)m_fanControlHubDevices[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                if (sourceFanHubDeviceInfo == null)
                {
                    continue;
                }

                wFanHubFirmwareControlStatus = new FanHubFirmwareControlStatus(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, false);
                // The stored value is read first so the flag is written only when it would change.
                status = wFanHubFirmwareControlStatus.IsEnable();
                if (!info.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.BuiltInSensor))
                {
                    // 開啟
                    if (!info.FanControlStatus)
                    {
                        if (!status)
                        {
                            wFanHubFirmwareControlStatus.Enable(true);
                        }
                    }
                    else
                    {
                        if (!status)
                        {
                            wFanHubFirmwareControlStatus.Enable(true);
                        }
                    }
                }
                else
                {
                    // 關閉
                    if (info.FanControlStatus)
                    {
                        if (status)
                        {
                            wFanHubFirmwareControlStatus.Enable(false);
                        }
                    }
                }
                wFanHubFirmwareControlStatus.Dispose();
            }

            ret = true;
            return ret;
        }

        public bool WriteData(List<HardwareMonitoredData> newHardwareMonitoredDatas)
        {
            // Returns false for empty data, for no hubs or for no readers. Otherwise it returns
            // false only if a hub that passed the check failed to take its temperatures. Hubs that
            // fail CheckEnableFirmwareControl4FanHubDevice are skipped and do not count as errors.
            bool ret = false;
            bool isError = false;
            int size = 0;
            if (newHardwareMonitoredDatas.Count == 0)
            {
                return ret;
            }

            if (m_fanControlHubDevices.Count == 0 || m_fanHubProfileRegisterReaders.Count == 0)
            {
                return ret;
            }

            lock (m_publicLocker)
            {
                // i is the device position, and it is also the sequence index used inside both
                // helper calls.
                size = m_fanControlHubDevices.Count;
                for (int i = 0; i < size; i++)
                {
                    if (CheckEnableFirmwareControl4FanHubDevice(i))
                    {
                        if (!FanHubDeviceUpdateExternalTemperatureInByProfile(i, newHardwareMonitoredDatas))
                        {
                            isError = true;
                        }
                    }
                }
                ret = !isError;
            }

            return ret;
        }

        public void Dispose()
        {
            // Disposal runs under the same lock as Initialize and WriteData, so the lists are not
            // cleared while either of those is walking them.
            lock (m_publicLocker)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated call returns here and does nothing more.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Hub objects are only removed from the list and are not disposed here, while
                // every reader is disposed before its list is cleared.
                if (m_fanControlHubDevices.Count > 0)
                {
                    m_fanControlHubDevices.Clear();
                }
                

                foreach (var reader in m_fanHubProfileRegisterReaders)
                { 
                    reader.Dispose();
                }
                m_fanHubProfileRegisterReaders.Clear();
            }

            IsDisposed = true;
        }

        protected void OnBeginHardwareMonitorRequest(ProductDeviceTypes externalTemperatureInDeviceFlag)
        {
            // With no subscriber, the status is left unchanged and nothing is raised.
            if (BeginHardwareMonitorRequest == null)
            {
                return;
            }
            HardwareMonitorRequestStatus = true;
            BeginHardwareMonitorRequestEventArgs pArgs = new BeginHardwareMonitorRequestEventArgs();
            pArgs.ReferenceFlag = externalTemperatureInDeviceFlag;
            BeginHardwareMonitorRequest(this, pArgs);
        }

        protected void OnEndHardwareMonitorRequest()
        {
            // With no subscriber, the status keeps its current value, so a status of true stays
            // true.
            if (EndHardwareMonitorRequest == null)
            {
                return;
            }
            HardwareMonitorRequestStatus = false;
            EndHardwareMonitorRequestEventArgs pArgs = new EndHardwareMonitorRequestEventArgs();
            EndHardwareMonitorRequest(this, pArgs);
            // For example, a handler that sets ReturnUseFlag to a value other than None keeps the
            // status true even though End was raised.
            HardwareMonitorRequestStatus = pArgs.ReturnUseFlag != HardwareMonitorUseFlags.None;
        }

        private bool CheckEnableFirmwareControl4FanHubDevice(int fanHubDeviceSequenceIndex)
        {
            // Returns true for a hub without the BuiltInSensor flag whatever its firmware control
            // state. For a hub with the flag, it returns that hub's FanControlStatus. It returns
            // false when no reader exists for the index or when the hub's info cannot be read. For
            // example, if hub 1 has no reader, the result is false, and WriteData skips hub 1
            // without an error.
            bool ret = false;
            int wIndex = 0;
            FanHubFirmwareInfo pCurrentFanHubFirmwareInfo = null;

            if (fanHubDeviceSequenceIndex > m_fanControlHubDevices.Count)
            {
                return ret;
            }

            // The profile reader index can differ from the device index, because Initialize skips
            // devices whose info conversion fails or that get no reader. The reader is found by
            // the device's sequence index; the device is picked by its own index.
            wIndex = FanHubProfileFinder.IndexOf(m_fanHubProfileRegisterReaders, (uint)fanHubDeviceSequenceIndex);
            if (wIndex < 0)
            {
                return ret;
            }
            if (wIndex > m_fanControlHubDevices.Count)
            {
                return ret;
            }
            if (!m_fanControlHubDevices[fanHubDeviceSequenceIndex].GetInfo(ref pCurrentFanHubFirmwareInfo))
            {
                return ret;
            }
            if (pCurrentFanHubFirmwareInfo == null)
            {
                return ret;
            }
            // ExternalConnectorStatus = 0 / 1 / 2 的時候, 不檢查 FanControlStatus
            ret = !pCurrentFanHubFirmwareInfo.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.BuiltInSensor);
            if (ret)
            {
                return ret;
            }
            ret = pCurrentFanHubFirmwareInfo.FanControlStatus;
            return ret;
        }

        /// <summary>
        /// 更新外部的溫度來源
        /// </summary>
        private bool FanHubDeviceUpdateExternalTemperatureInByProfile(int fanHubDeviceSequenceIndex, List<HardwareMonitoredData> sourceHardwareMonitoredDatas)
        {
            // Reads one curve config per fan channel from the hub's reader.
            // FanHubTemperatureInConverter.Extract then turns those configs and the monitored data
            // into the temperature list, which goes to the hub through SetTemperature. If there
            // are no configs or no extracted temperatures, the method returns false, which
            // WriteData reports as an error.
            bool ret = false;
            List<int> pCurrentTemperature = null;
            List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs = null;
            int wIndex = 0;
            if (sourceHardwareMonitoredDatas.Count == 0)
            {
                return ret;
            }
            if (fanHubDeviceSequenceIndex > m_fanControlHubDevices.Count)
            {
                return ret;
            }
            wIndex = FanHubProfileFinder.IndexOf(m_fanHubProfileRegisterReaders, (uint)fanHubDeviceSequenceIndex);
            if (wIndex < 0)
            {
                return ret;
            }
            if (wIndex > m_fanControlHubDevices.Count)
            {
                return ret;
            }

            pCurrentSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();
            RetrieveProfile(m_fanHubProfileRegisterReaders[wIndex], ref pCurrentSmartFanMultiCurveConfigs);
            if (pCurrentSmartFanMultiCurveConfigs.Count == 0)
            {
                return ret;
            }
            pCurrentTemperature = new List<int>();
            FanHubTemperatureInConverter.Extract(pCurrentSmartFanMultiCurveConfigs, sourceHardwareMonitoredDatas, ref pCurrentTemperature);
            if (pCurrentTemperature.Count == 0)
            {
                return ret;
            }
            // The device is addressed by its own position, while the reader came from the position
            // that FanHubProfileFinder looked up.
            ret = m_fanControlHubDevices[fanHubDeviceSequenceIndex].SetTemperature(pCurrentTemperature);
            return ret;
        }

        private bool FanHubDeviceSetupByMemberVariables()
        {
            // Applies the same firmware-control rule as EnableFirmwareControl but ignores the
            // result of each Enable. For each hub that has a reader, it then writes every fan
            // channel's stored curve to the hardware. The result is true whenever the device list
            // is non-empty.
            bool ret = false;
            int wIndex = 0;
            FanHubDeviceInfo sourceFanHubDeviceInfo = null;
            FanHubFirmwareControlStatus pFanHubFirmwareControlStatus = null;

            if (m_fanControlHubDevices.Count == 0)
            {
                return ret;
            }

            if (m_fanControlHubDevices.Count != m_fanControlHubDevices.Count)
            {
                return ret;
            }

            for (int i = 0; i < m_fanControlHubDevices.Count; i++)
            {
                FanHubFirmwareInfo info = null;
                // A hub whose info cannot be read gets neither the flag update nor its curves.
                if (!m_fanControlHubDevices[i].GetInfo(ref info))
                {
                    continue;
                }

                FanHubDeviceInfoConverter.To((uint)i, m_fanControlHubDevices[i].Vendor, m_fanControlHubDevices[i].ProductID, (uint)m_fanControlHubDevices[i].FanControlCount, (uint)m_fanControlHubDevices[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                if (sourceFanHubDeviceInfo == null)
                {
                    continue;
                }

                pFanHubFirmwareControlStatus = new FanHubFirmwareControlStatus(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, false);
                if (!info.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.BuiltInSensor))
                {
                    // 開啟
                    if (!info.FanControlStatus)
                    {
                        m_fanControlHubDevices[i].Enable(true);
                        Thread.Sleep(100);
                        pFanHubFirmwareControlStatus.Enable(true);
                    }
                    else
                    {
                        pFanHubFirmwareControlStatus.Enable(true);
                    }
                }
                else
                {
                    // 關閉
                    if (info.FanControlStatus)
                    {
                        m_fanControlHubDevices[i].Enable(false);
                        Thread.Sleep(100);
                        pFanHubFirmwareControlStatus.Enable(false);
                    }
                    else
                    {
                        pFanHubFirmwareControlStatus.Enable(false);
                    }
                }
                pFanHubFirmwareControlStatus.Dispose();

                // A hub without a reader stops here after the flag update, so its hardware curves
                // are not rewritten.
                wIndex = FanHubProfileFinder.IndexOf(m_fanHubProfileRegisterReaders, (uint)i);
                if (wIndex < 0)
                {
                    continue;
                }

                // Each channel's stored config is converted by HIDDataConverter into a
                // FanControlConfig and sent with Set, followed by 100 ms. A channel whose read or
                // conversion fails is skipped. For example, 3 fans that all convert give 3 Set
                // calls and about 300 ms of waiting.
                for (uint j = 0; j < m_fanControlHubDevices[i].FanControlCount; j++)
                {
                    SmartFanMultiCurveConfig config = new SmartFanMultiCurveConfig();
                    FanControlConfig hardwareConfig = new FanControlConfig();

                    if (m_fanHubProfileRegisterReaders[wIndex].Read((int)j, ref config) && HIDDataConverter.To(config, ref hardwareConfig))
                    {
                        m_fanControlHubDevices[i].Set((int)j, hardwareConfig);
                        Thread.Sleep(100);
                    }
                }
            }

            ret = true;

            return ret;
        }

        private bool RetrieveFanHubDevice(ref List<IFanControlHubBase> pCurrentFanControlHubDevices)
        {
            // Clears the caller's list before filling it. The result is false only for a null list
            // and otherwise true, even when no hub is found.
            bool ret = false;
            if (pCurrentFanControlHubDevices == null)
            {
                return ret;
            }
            if (pCurrentFanControlHubDevices.Count > 0)
            {
                pCurrentFanControlHubDevices.Clear();
            }
            FanHubDeviceManagement.Instance.Get(ref pCurrentFanControlHubDevices);

            ret = true;
            return ret;
        }

        private bool RetrieveFanHubProfileReader(FanHubDeviceInfo sourceFanHubDeviceInfo, out FanHubProfileRegisterCurrent pCurrentFanHubProfileReader)
        {
            // Any exception while opening or reading the group selection register counts as having
            // no saved selection, and the register is disposed in both cases. On success, a reader
            // is opened for the saved group and subscribed to Changed, so later profile edits
            // start a new check timer. The caller owns the reader.
            bool ret = false;
            FanHubProfileGroupSelectionRegister pFanHubProfileGroupSelectionRegister = null;
            uint pGroupIndex = 0;
            pCurrentFanHubProfileReader = null;
            try
            {
                pFanHubProfileGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);
                ret = pFanHubProfileGroupSelectionRegister.Read(ref pGroupIndex);
            }
            catch
            {
                // When intialized ( when the point to file didn't exist )
                ret = false;
            }
            finally
            {
                if (pFanHubProfileGroupSelectionRegister != null)
                {
                    pFanHubProfileGroupSelectionRegister.Dispose();
                }
            }

            if (!ret)
            {
                return ret;
            }
            pCurrentFanHubProfileReader = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, pGroupIndex);
            pCurrentFanHubProfileReader.Changed += FanHubProfileRegister_Changed;

            ret = true;
            return ret;
        }

        private bool RetrieveFanHubProfileReader(ref List<FanHubProfileRegisterCurrent> pCurrentFanHubProfileReaders)
        {
            // Disposes and clears the caller's readers, then builds one reader per hub that has a
            // saved group. Unlike the single-hub overload, it neither catches register exceptions
            // nor creates default profiles. It returns true even when no hub yields a reader.
            bool ret = false;
            if (pCurrentFanHubProfileReaders == null)
            {
                return ret;
            }
            if (pCurrentFanHubProfileReaders.Count > 0)
            {
                foreach (var reader in pCurrentFanHubProfileReaders)
                {
                    reader.Dispose();
                }
                pCurrentFanHubProfileReaders.Clear();
            }

            if (m_fanControlHubDevices.Count == 0)
            {
                ret = true;
                return ret;
            }

            for (int i = 0; i < m_fanControlHubDevices.Count; i++)
            {
                FanHubDeviceInfo sourceFanHubDeviceInfo = null;
                FanHubProfileGroupSelectionRegister wFanHubProfileGroupSelectionRegister = null;
                uint wGroupIndex = 0;

                FanHubProfileRegisterCurrent wCurrentFanHubProfileReader = null;
                ret = false;

                FanHubDeviceInfoConverter.To((uint)i, m_fanControlHubDevices[i].Vendor, m_fanControlHubDevices[i].ProductID, (uint)m_fanControlHubDevices[i].FanControlCount, (uint)m_fanControlHubDevices[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                if (sourceFanHubDeviceInfo == null)
                {
                    continue;
                }

                wFanHubProfileGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);
                if (!wFanHubProfileGroupSelectionRegister.Read(ref wGroupIndex))
                {
                    wFanHubProfileGroupSelectionRegister.Dispose();
                    continue;                    
                }

                wFanHubProfileGroupSelectionRegister.Dispose();
                wCurrentFanHubProfileReader = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, wGroupIndex);
                wCurrentFanHubProfileReader.Changed += FanHubProfileRegister_Changed;

                pCurrentFanHubProfileReaders.Add(wCurrentFanHubProfileReader);                
            }

            ret = true;
            return ret;
        }

        /// <summary>
        /// 確認Profile是否有設定motherboard為溫度來源 Only For StartupAPP
        /// </summary>
        private bool CheckSmartFanProfile4AnyMbTemperatureInput()
        {
            // Enumerates hubs fresh from the device manager, independent of the cached lists. It
            // opens a temporary reader on each hub's saved group and returns true when any hub's
            // channel selects the motherboard as its temperature source. Hubs without a selection
            // or without channels are skipped. Exceptions are written to the console and give
            // false.
            bool ret = false;

            List<IFanControlHubBase> fanHubs = null;

            FanHubDeviceManagement fanDevManager = FanHubDeviceManagement.Instance;
            fanHubs = new List<IFanControlHubBase>();
            fanDevManager.Get(ref fanHubs);
            if (fanHubs.Count == 0)
            {
                return ret;
            }

            List<List<SmartFanMultiCurveConfig>> fanProfile = null;
            List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs = null;

            bool isProfileFind = false;
            try
            {
                // fanProfile has one slot per hub, so index i stays aligned with fanHubs even when
                // a hub is skipped and its slot stays empty.
                fanProfile = new List<List<SmartFanMultiCurveConfig>>();
                for (int i = 0; i < fanHubs.Count; i++)
                {
                    fanProfile.Add(new List<SmartFanMultiCurveConfig>());
                }

                pCurrentSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();
                for (int i = 0; i < fanHubs.Count; i++)
                {
                    FanHubDeviceInfo sourceFanHubDeviceInfo = null;
                    FanHubProfileGroupSelectionRegister wFanHubProfileGroupSelectionRegister = null;
                    uint wGroupIndex = 0;

                    FanHubDeviceInfoConverter.To((uint)i, fanHubs[i].Vendor, fanHubs[i].ProductID, (uint)fanHubs[i].FanControlCount, (uint)fanHubs[i].TemperatureInCount, ref sourceFanHubDeviceInfo);
                    if (sourceFanHubDeviceInfo == null)
                    {
                        continue;
                    }

                    wFanHubProfileGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);
                    if (!wFanHubProfileGroupSelectionRegister.Read(ref wGroupIndex))
                    {
                        wFanHubProfileGroupSelectionRegister.Dispose();
                        continue;
                    }

                    wFanHubProfileGroupSelectionRegister.Dispose();

                    RetrieveProfile(sourceFanHubDeviceInfo, wGroupIndex, ref pCurrentSmartFanMultiCurveConfigs);

                    if (pCurrentSmartFanMultiCurveConfigs.Count == 0)
                    {
                        continue;
                    }

                    isProfileFind = true;
                    for (int j = 0; j < pCurrentSmartFanMultiCurveConfigs.Count; j++)
                    {
                        // fanProfile[i] keeps hub i's configs because the shared list is cleared
                        // and refilled for the next hub.
                        fanProfile[i].Add((SmartFanMultiCurveConfig)pCurrentSmartFanMultiCurveConfigs[j].Clone());
                    }
                }

                if (!isProfileFind)
                {
                    return ret;
                }

                for (int i = 0; i < fanProfile.Count; i++)
                {
                    if (CheckSmartFanProfile4TemperatureInputSource(fanProfile[i], ProductDeviceTypes.Motherboard))
                    {
                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ret = false;
            }

            return ret;
        }

        private void RetrieveProfile(FanHubDeviceInfo sourceFanHubDeviceInfo, uint sourceGroupIndex, ref List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs)
        {
            // Opens a temporary reader on the given group and reads one config per fan channel,
            // then disposes the reader. The Read result is ignored, so a failed read still adds a
            // freshly constructed config. For example, FanControlCount 4 always yields 4 entries.
            FanHubProfileRegisterCurrent pFanHubProfile = null;
            if (pCurrentSmartFanMultiCurveConfigs == null)
            {
                return;
            }
            if (pCurrentSmartFanMultiCurveConfigs.Count > 0)
            {
                pCurrentSmartFanMultiCurveConfigs.Clear();
            }
            if (sourceFanHubDeviceInfo.FanControlCount == 0)
            {
                return;
            }
            pFanHubProfile = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, sourceGroupIndex, false);
            for (int i = 0; i < sourceFanHubDeviceInfo.FanControlCount; i++)
            {
                SmartFanMultiCurveConfig mSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();
                pFanHubProfile.Read(i, ref mSmartFanMultiCurveConfig);
                pCurrentSmartFanMultiCurveConfigs.Add(mSmartFanMultiCurveConfig);
            }
            pFanHubProfile.Dispose();
        }

        private void RetrieveProfile(FanHubProfileRegisterCurrent sourceProfileReader, ref List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs)
        {
            // Uses the caller's reader without disposing it. The channel count comes from the
            // reader's DeviceInfo, and as in the other overload, each Read result is ignored.
            int pFanControlCount = 0;
            if (pCurrentSmartFanMultiCurveConfigs == null)
            {
                return;
            }
            if (pCurrentSmartFanMultiCurveConfigs.Count > 0)
            {
                pCurrentSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceProfileReader.DeviceInfo.FanControlCount == 0)
            {
                return;
            }
            pFanControlCount = (int)sourceProfileReader.DeviceInfo.FanControlCount;

            for (int i = 0; i < pFanControlCount; i++)
            {
                SmartFanMultiCurveConfig mSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();
                sourceProfileReader.Read(i, ref mSmartFanMultiCurveConfig);
                pCurrentSmartFanMultiCurveConfigs.Add(mSmartFanMultiCurveConfig);
            }
        }

        private bool CheckSmartFanProfile4TemperatureInputSource(List<SmartFanMultiCurveConfig> sourceSmartFanMultiCurveConfigs, ProductDeviceTypes compareDeviceType)
        {
            // Maps each channel's TemperatureInputSelection to a device type and compares it for
            // equality, not as a flag test. It returns true at the first match and false for an
            // empty list.
            bool ret = false;
            if (sourceSmartFanMultiCurveConfigs.Count == 0)
            {
                return ret;
            }

            foreach (var temperatureInput in sourceSmartFanMultiCurveConfigs)
            {
                if (SmartFanMultiCurveConfigConverter.ToProductDeviceType(temperatureInput.TemperatureInputSelection) == compareDeviceType)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private void RetrieveTemperatureInSelectionFromProfile(List<SmartFanMultiCurveConfig> sourceSmartFanMultiCurveConfigs, ref List<int> destinationTemperatureInSelections)
        {
            if (destinationTemperatureInSelections == null)
            {
                return ;
            }
            if (destinationTemperatureInSelections.Count > 0)
            {
                destinationTemperatureInSelections.Clear();
            }
        }

        private bool SendHardwareMonitorRequest()
        {
            // Scans every reader's profile and combines the result into one source flag. A result
            // of None ends an active request, while any other value raises Begin with that flag on
            // every scan. For example, readers reporting [Motherboard, Builtin] give
            // Begin(Motherboard), and [Builtin, Builtin] gives None, which ends an active request.
            bool ret = false;
            ProductDeviceTypes externalTemperatureInDeviceFlag = ProductDeviceTypes.None;

            List<ProductDeviceTypes> externalTemperatureFromDevice = null;

            if (m_fanHubProfileRegisterReaders.Count == 0)
            {
                return ret;
            }

            externalTemperatureFromDevice = new List<ProductDeviceTypes>();

            // ReInitialize and Dispose clear and dispose the readers under the same lock.
            lock (m_publicLocker)
            {
                RetrieveTemperatureInDeviceTypeFromAllDeviceProfile(ref externalTemperatureFromDevice);
            }
            // The list is empty only when there are no readers, because every reader adds exactly
            // one entry.
            if (externalTemperatureFromDevice.Count == 0)
            {
                return ret;
            }

            RetrieveExternalDevice(externalTemperatureFromDevice, out externalTemperatureInDeviceFlag);

            if (externalTemperatureInDeviceFlag == ProductDeviceTypes.None)
            {
                if (HardwareMonitorRequestStatus)
                {
                    OnEndHardwareMonitorRequest();
                }
            }
            else
            {
                OnBeginHardwareMonitorRequest(externalTemperatureInDeviceFlag);
            }

            ret = true;
            return ret;
        }

        private bool CreateProfiles4FanHub(FanHubDeviceInfo sourceFanHubDeviceInfo)
        {
            // Returns false if the vendor ID, product ID, fan count or temperature input count is
            // zero. If a group selection already exists, it returns true without writing anything.
            // Any step that returns false stops the sequence, and exceptions are written to the
            // console and give false. The selection register, creator and reader are disposed in
            // finally whatever the outcome.
            bool ret = false;
            FanHubProfileCreator pFanHubProfileCreator = null;
            FanHubProfileGroupSelectionRegister mFanHubProfileGroupSelectionRegister = null;
            uint pGroupIndex = 0;
            FanHubProfileRegisterCurrent mFanHubProfileReader = null;
            string profileName = "Profile";

            if ((sourceFanHubDeviceInfo.VendorID == 0) ||
                (sourceFanHubDeviceInfo.ProductID == 0) ||
                (sourceFanHubDeviceInfo.FanControlCount == 0) ||
                (sourceFanHubDeviceInfo.TemperatureInCount == 0))
            {
                return ret;
            }

            try
            {
                mFanHubProfileGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);
                ret = mFanHubProfileGroupSelectionRegister.Read(ref pGroupIndex);
                if (ret)
                {
                    return ret;
                }

                // Adds a group named "Profile" to the group map, and the map writes back the new
                // group index. The selection write and the creator below both need that index.
                ret = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo).Write(profileName, ref pGroupIndex);
                if (!ret)
                {
                    return ret;
                }

                ret = mFanHubProfileGroupSelectionRegister.Write(pGroupIndex);
                if (!ret)
                {
                    return ret;
                }

                pFanHubProfileCreator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, pGroupIndex);
                // Fills the new group with the default fan levels from SmartFanLevels.Data.
                ret = pFanHubProfileCreator.Write(SmartFanLevels.Data);
                if (!ret)
                {
                    return ret;
                }

                mFanHubProfileReader = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, pGroupIndex, false);
                // Copies the group's data into the current profile, so the reader that Initialize
                // opens next finds curves to read.
                ret = mFanHubProfileReader.CopyFromGroupIndex();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ret = false;
            }
            finally
            {
                if (pFanHubProfileCreator != null)
                {
                    pFanHubProfileCreator.Dispose();
                }
                if (mFanHubProfileGroupSelectionRegister != null)
                {
                    mFanHubProfileGroupSelectionRegister.Dispose();
                }
                if (mFanHubProfileReader != null)
                {
                    mFanHubProfileReader.Dispose();
                }
            }

            return ret;
        }

        private void RetrieveTemperatureInDeviceTypeFromAllDeviceProfile(ref List<ProductDeviceTypes> pCurrentTemperatureInFromDevice)
        {
            // Adds one entry per reader, in reader order. The entry is Motherboard, DigitalIO,
            // both combined with a bitwise OR, or Builtin when no channel selects either. A reader
            // whose device has no fan channels yields an empty config list and therefore Builtin.
            ProductDeviceTypes externalTemperatureInDeviceType = ProductDeviceTypes.None;
            int size = 0;
            bool isMbUsed = false;
            bool isExternalUsed = false;

            if (pCurrentTemperatureInFromDevice == null)
            {
                return;
            }
            if (pCurrentTemperatureInFromDevice.Count > 0)
            {
                pCurrentTemperatureInFromDevice.Clear();
            }

            if (m_fanHubProfileRegisterReaders == null)
            {
                return;
            }

            if (m_fanHubProfileRegisterReaders.Count == 0)
            {
                return;
            }

            size = m_fanHubProfileRegisterReaders.Count;
            // The ref parameter is pointed at a new list, so the caller's variable receives the
            // list filled below.
            pCurrentTemperatureInFromDevice = new List<ProductDeviceTypes>();
            for (int i = 0; i < size; i++)
            {
                List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();
                RetrieveProfile(m_fanHubProfileRegisterReaders[i], ref pCurrentSmartFanMultiCurveConfigs);

                isMbUsed = false;
                isExternalUsed = false;
                if (pCurrentSmartFanMultiCurveConfigs.Count > 0)
                {
                    isMbUsed = CheckSmartFanProfile4TemperatureInputSource(pCurrentSmartFanMultiCurveConfigs, ProductDeviceTypes.Motherboard);
                    isExternalUsed = CheckSmartFanProfile4TemperatureInputSource(pCurrentSmartFanMultiCurveConfigs, ProductDeviceTypes.DigitalIO);
                }
                
                externalTemperatureInDeviceType = ProductDeviceTypes.None;
                if (isMbUsed || isExternalUsed)
                {
                    if (isMbUsed)
                    {
                        externalTemperatureInDeviceType = ProductDeviceTypes.Motherboard;
                    }
                    if (isExternalUsed)
                    {
                        externalTemperatureInDeviceType = externalTemperatureInDeviceType | ProductDeviceTypes.DigitalIO;
                    }
                }
                else
                {
                    externalTemperatureInDeviceType = ProductDeviceTypes.Builtin;
                }
                pCurrentTemperatureInFromDevice.Add(externalTemperatureInDeviceType);
            }
        }

        private void RetrieveExternalDevice(List<ProductDeviceTypes> sourceTemperatureInFromDevice, out ProductDeviceTypes destinationTemperatureInFromDeviceFlag)
        {
            // Combines the flags with a bitwise OR, and Builtin entries add nothing. For example,
            // [Builtin, Motherboard|DigitalIO] gives Motherboard|DigitalIO, and a list of only
            // Builtin gives None.
            bool isMbUsed = false;
            bool isExternalUsed = false;
            destinationTemperatureInFromDeviceFlag = ProductDeviceTypes.None;
            for (int i = 0; i < sourceTemperatureInFromDevice.Count; i++)
            {
                if (sourceTemperatureInFromDevice[i].HasFlag(ProductDeviceTypes.Motherboard))
                {
                    isMbUsed = true;
                    break;
                }
            }
            for (int i = 0; i < sourceTemperatureInFromDevice.Count; i++)
            {
                if (sourceTemperatureInFromDevice[i].HasFlag(ProductDeviceTypes.DigitalIO))
                {
                    isExternalUsed = true;
                    break;
                }
            }

            if (isMbUsed)
            {
                destinationTemperatureInFromDeviceFlag = ProductDeviceTypes.Motherboard;
            }
            if (isExternalUsed)
            {
                destinationTemperatureInFromDeviceFlag = destinationTemperatureInFromDeviceFlag | ProductDeviceTypes.DigitalIO;
            }
        }

        private void BeginCheckProfileTimer()
        {
            // Each call creates a separate timer, and no reference to it is kept; the Elapsed
            // handler reaches it through sender. Several changes in quick succession each start
            // their own timer, so the scan runs once per change.
            System.Timers.Timer checkProfileTimer = new System.Timers.Timer(500);
            checkProfileTimer.Elapsed += CheckProfileTimer_Elapsed;
            checkProfileTimer.Start();
        }

        private void FanHubProfileRegister_Changed(object sender, EventArgs e)
        {
            // Any reader's change schedules a scan of all readers, not just the one that changed.
            if (!(sender is FanHubProfileRegisterCurrent))
            {
                return;
            }
            BeginCheckProfileTimer();
        }

        /// <summary>
        /// Runs on a thread-pool thread; SendHardwareMonitorRequest reads the readers under
        /// m_publicLocker. Stopping first makes each timer fire once, so a 500 ms check runs once
        /// per start.
        /// </summary>
        private void CheckProfileTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            System.Timers.Timer timer = null;

            timer = sender as System.Timers.Timer;
            if (timer == null)
            {
                return;
            }
            timer.Stop();
            SendHardwareMonitorRequest();
        }
    }
}
