/*
 * Runs the background side of the fan control. Start reads the timer intervals, creates the
 * motherboard timer and the registry mediator, and publishes one batch of readings at once. It
 * then has FanHubSystemHealthManagement apply the stored curves and starts the hub-scan timer.
 * Each batch from the motherboard timer goes to the hubs and to the mediator. Hubs ask for
 * readings through Begin/EndHardwareMonitorRequest, and the motherboard timer keeps running while
 * a hub or the console's use flag in the mediator still wants it.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.HardwareMonitor.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware.Mainboard;
using SmartFanSensord.Management;
using SmartFanSensord.Management.FanHub;
using SmartFanSensord.Management.Motherboard;

namespace SmartFanSensord
{
    /// <summary>
    /// Joins the sensord's parts: applies the stored curves to every hub, feeds the motherboard
    /// readings to the hubs while a curve or the console asks for them, publishes those readings
    /// for the console and rescans the hubs on the hub-scan interval.
    /// </summary>
    public class SmartFanSensordService : IDisposable
    {
        #region Properties

        /// <summary>
        /// Lets Dispose run its cleanup only once.
        /// </summary>
        public bool IsDisposed { get; protected set; }

        #endregion


        #region Fields

        private const string MEDIATOR_SOURCE_NAME = "SmartFanSensord";

        private FanHubSystemHealthManagement m_fanHubSystemHealthManagement;

        private MotherboardHardwareMonitorTimer m_motherboardHardwareMonitorTimer;

        private RegMotherboardMediator m_motherboardHardwareMonitorMediator;

        /// <summary>
        /// A System.Timers.Timer without a synchronizing object raises Elapsed on pool threads, so
        /// scans can run at the same time as the DataAvailable handler, or overlap one another if a
        /// scan outlasts the interval.
        /// </summary>
        private Timer m_fanHubScanTimer;

        #endregion


        #region Methods

        /// <summary>
        /// Reads the intervals, publishes the motherboard readings once, hooks the hardware-monitor
        /// requests, applies the stored curves and starts the hub-scan timer.
        /// </summary>
        public bool Start()
        {
            bool ret = false;
            int fanHubScanInterval = 0;
            int motherboardInterval = 0;
            List<HardwareMonitoredData> motherboardDatas = new List<HardwareMonitoredData>();
            SmartFanTimerPreferences timerPreferences = new SmartFanTimerPreferences();

            timerPreferences.ReadInterval4FanHub(out fanHubScanInterval);
            timerPreferences.ReadHardwareMonitorInterval4Motherboard(out motherboardInterval);

            m_motherboardHardwareMonitorMediator = new RegMotherboardMediator(MEDIATOR_SOURCE_NAME);

            m_motherboardHardwareMonitorTimer = new MotherboardHardwareMonitorTimer();
            m_motherboardHardwareMonitorTimer.Interval = motherboardInterval;
            // Subscribed here but not started; only a hub request or the console's use flag starts
            // the readings.
            m_motherboardHardwareMonitorTimer.DataAvailable += MotherboardHardwareMonitorTimer_DataAvailable;

            // The console builds its temperature-input list from the published readings, so they
            // are there from the start, whatever its use flag says.
            m_motherboardHardwareMonitorTimer.Read(ref motherboardDatas);
            // This first batch goes only to the mediator; the hubs receive readings only once the
            // timer runs.
            m_motherboardHardwareMonitorMediator.Write(motherboardDatas);

            m_fanHubSystemHealthManagement = new FanHubSystemHealthManagement();
            // Hooked before Initialize and after the timer exists, so any request raised during
            // Initialize finds a timer to start or stop.
            m_fanHubSystemHealthManagement.BeginHardwareMonitorRequest += FanHubSystemHealthManagement_BeginHardwareMonitorRequest;
            m_fanHubSystemHealthManagement.EndHardwareMonitorRequest += FanHubSystemHealthManagement_EndHardwareMonitorRequest;
            // Start returns only the hub setup result; the scan timer starts even on false, so a
            // later scan can call ReInitialize.
            ret = m_fanHubSystemHealthManagement.Initialize();

            // System.Timers.Timer throws for an interval of zero or less, so the preference must
            // give a positive value.
            m_fanHubScanTimer = new Timer(fanHubScanInterval);
            m_fanHubScanTimer.Elapsed += FanHubScanTimer_Elapsed;
            m_fanHubScanTimer.Start();

            return ret;
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            if (m_fanHubScanTimer != null)
            {
                // The scan timer is stopped first so that no further scan starts calling into the
                // hub manager while it is being disposed.
                m_fanHubScanTimer.Stop();
                m_fanHubScanTimer.Dispose();
            }
            if (m_motherboardHardwareMonitorTimer != null)
            {
                // Unsubscribing before Dispose keeps a late batch from being written to the hub
                // manager.
                m_motherboardHardwareMonitorTimer.DataAvailable -= MotherboardHardwareMonitorTimer_DataAvailable;
                m_motherboardHardwareMonitorTimer.Dispose();
            }
            if (m_fanHubSystemHealthManagement != null)
            {
                m_fanHubSystemHealthManagement.Dispose();
            }

            IsDisposed = true;
        }

        private HardwareMonitorUseFlags ReadConsoleUseFlag()
        {
            HardwareMonitorUseFlags useFlag = HardwareMonitorUseFlags.None;

            // None means the console does not need readings.
            m_motherboardHardwareMonitorMediator.ReadUseFlag(out useFlag);

            return useFlag;
        }

        private void StartMotherboardHardwareMonitorTimer()
        {
            // The IsRunning check means repeated requests do not restart a timer that is already
            // running.
            if (!m_motherboardHardwareMonitorTimer.IsRunning())
            {
                m_motherboardHardwareMonitorTimer.Start();
            }
        }

        private void FanHubSystemHealthManagement_BeginHardwareMonitorRequest(object sender, BeginHardwareMonitorRequestEventArgs e)
        {
            StartMotherboardHardwareMonitorTimer();
        }

        /// <summary>
        /// Hands back the console's use flag, and stops the readings only when nothing uses them.
        /// </summary>
        private void FanHubSystemHealthManagement_EndHardwareMonitorRequest(object sender, EndHardwareMonitorRequestEventArgs e)
        {
            e.ReturnUseFlag = ReadConsoleUseFlag();
            // The console's flag goes back to the requester, and the timer stops only when that
            // flag is None, so a hub ending its request does not cut off the console.
            if (e.ReturnUseFlag == HardwareMonitorUseFlags.None)
            {
                m_motherboardHardwareMonitorTimer.Stop();
            }
        }

        private void MotherboardHardwareMonitorTimer_DataAvailable(object sender, HardwareMonitorDataAvailableEventArgs e)
        {
            // The same batch goes to the hubs first and is then published.
            m_fanHubSystemHealthManagement.WriteData(e.Data);
            m_motherboardHardwareMonitorMediator.Write(e.Data);
        }

        private void FanHubScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A change in the number of hubs rebuilds the hub manager's state before the firmware
            // flag is handled.
            if (m_fanHubSystemHealthManagement.IsDeviceCountChanged())
            {
                m_fanHubSystemHealthManagement.ReInitialize();
            }

            // Each scan either enables firmware control or refreshes the stored flag, never both.
            if (m_fanHubSystemHealthManagement.IsNeedEnableFirmwareControl())
            {
                m_fanHubSystemHealthManagement.EnableFirmwareControl();
            }
            else
            {
                m_fanHubSystemHealthManagement.RefreshFirmwareControlFlag();
            }

            // Restarts the readings when the console wants them even if no hub has asked, for
            // example after an End request stopped the timer.
            if (ReadConsoleUseFlag() != HardwareMonitorUseFlags.None)
            {
                StartMotherboardHardwareMonitorTimer();
            }
        }

        #endregion
    }
}
