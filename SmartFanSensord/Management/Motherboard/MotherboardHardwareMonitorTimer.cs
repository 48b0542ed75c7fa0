/*
 * Polls CPU sensor readings on a System.Timers.Timer and hands cloned copies to DataAvailable
 * subscribers. Start takes one reading at once, raises the event with it, and only then starts the
 * timer. On each tick the timer is stopped, a new reading is taken and raised, and the timer
 * restarts only if Status is still Running. Readings come from RetrieveHardwareMonitorData, which
 * tries the SPIO source first and falls back to a per-vendor package temperature when SPIO yields
 * nothing. Timer setup, Status changes and every read are serialized on m_resourceReadLocker,
 * which C# lock lets the same thread re-enter.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using HMD = Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData;

namespace SmartFanSensord.Management.Motherboard
{
    /// <summary>
    /// Typical lifetime: construct, optionally set Interval, call Start; Stop pauses while keeping
    /// the timer object, and only Dispose releases it.
    /// </summary>
    public class MotherboardHardwareMonitorTimer : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised only with a non-empty list, both from Start and from each tick; handlers get
        /// clones, so changing them never touches the lists used here. On ticks, handlers run on a
        /// timer thread while m_resourceReadLocker is held.
        /// </summary>
        public event EventHandler<HardwareMonitorDataAvailableEventArgs> DataAvailable;

        #endregion


        #region Properties

        /// <summary>
        /// Set to Running by Start and the Interval setter, and to Stop by Stop and Dispose; the
        /// tick handler reads it to decide whether to read and whether to re-arm.
        /// </summary>
        public Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus Status { get; private set; }

        public double Interval
        {
            get { return m_interval; }
            // When running, a new value restarts the timer at once, so the wait starts again from
            // zero; when not running, the value is only stored for the next Start. An equal value
            // returns early and leaves a running timer untouched.
            set
            {
                if (m_interval == value)
                {
                    return;
                }

                m_interval = value;

                if (!IsRunning())
                {
                    return;
                }

                lock (m_resourceReadLocker)
                {
                    StartTimer(m_interval);
                    Status = Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Running;
                }
            }
        }

        public bool IsDisposed { get; protected set; }

        #endregion


        #region Fields

        /// <summary>
        /// Milliseconds, the unit System.Timers.Timer.Interval uses.
        /// </summary>
        private double m_interval;

        /// <summary>
        /// Created lazily by StartTimer and kept across Stop and Start; only Dispose sets it back
        /// to null.
        /// </summary>
        private Timer m_hardwareMonitorTimer;

        /// <summary>
        /// Created on the first SPIO read and reused for every later read.
        /// </summary>
        private Norrano.EnvironmentControl.HardwareMonitor.HardwareMonitorControl m_hardwareMonitorManager;

        /// <summary>
        /// Serializes timer changes, Status updates and hardware reads, so a tick, Start, Stop and
        /// an Interval change never run their guarded parts at the same time.
        /// </summary>
        private object m_resourceReadLocker;

        #endregion


        #region Constructors

        public MotherboardHardwareMonitorTimer()
        {
            // 5 seconds gives 5000 ms.
            m_interval = TimeSpan.FromSeconds(5).TotalMilliseconds;
            m_hardwareMonitorTimer = null;
            m_hardwareMonitorManager = null;
            m_resourceReadLocker = new object();
            Status = Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Stop;

            IsDisposed = false;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Returns false without creating a timer if the first read finds nothing, so a caller can
        /// tell a board with no readable sensor from a running monitor. Subscribers get the first
        /// reading before the timer exists, so they don't wait a full interval. Any exception from
        /// StartTimer is swallowed and reported as false.
        /// </summary>
        public bool Start()
        {
            var isTimerStarted = false;
            var currentTemperatureDatas = new List<HMD>();

            Read(ref currentTemperatureDatas);

            if (currentTemperatureDatas.Count == 0)
            {
                return isTimerStarted;
            }

            OnDataAvailable(this, currentTemperatureDatas);

            lock (m_resourceReadLocker)
            {
                try
                {
                    StartTimer(Interval);
                    isTimerStarted = true;
                    Status = Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Running;
                }
                catch
                {
                    isTimerStarted = false;
                }
            }

            return isTimerStarted;
        }

        public void Stop()
        {
            // Skips the lock when no timer was ever created; the null check is repeated inside the
            // lock.
            if (m_hardwareMonitorTimer == null)
            {
                return;
            }

            lock (m_resourceReadLocker)
            {
                if (m_hardwareMonitorTimer != null)
                {
                    m_hardwareMonitorTimer.Stop();
                }
                // A tick already waiting on the lock will see Stop and return without reading or
                // restarting.
                Status = Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Stop;
            }
        }

        /// <summary>
        /// The Status term matters because the tick handler stops the timer while it reads, so a
        /// monitor in the middle of a tick still counts as running. Before the first successful
        /// Start this is always false.
        /// </summary>
        public bool IsRunning()
        {
            var isRunning = false;
            var isStatusRunning = false;

            if (m_hardwareMonitorTimer == null)
            {
                return isRunning;
            }

            isRunning = m_hardwareMonitorTimer.Enabled;
            isStatusRunning = Status == Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Running;
            isRunning = isRunning | isStatusRunning;

            return isRunning;
        }

        /// <summary>
        /// Performs a full read, including creating the SPIO source on first use, and reports
        /// whether any entries came back.
        /// </summary>
        public bool IsAnyExist()
        {
            var pCurrentHardwareMonitoredDatas = new List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData>();

            Read(ref pCurrentHardwareMonitoredDatas);

            return pCurrentHardwareMonitoredDatas.Count > 0;
        }

        /// <summary>
        /// Clears the caller's list and fills it with current readings; a null list is ignored. The
        /// ref parameter is never reassigned, so the caller's own list instance is what gets
        /// filled.
        /// </summary>
        public void Read(ref List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData> pCurrentHardwareMonitoredDatas)
        {
            if (pCurrentHardwareMonitoredDatas == null)
            {
                return;
            }

            if (pCurrentHardwareMonitoredDatas.Count > 0)
            {
                pCurrentHardwareMonitoredDatas.Clear();
            }

            lock (m_resourceReadLocker)
            {
                RetrieveHardwareMonitorData(ref pCurrentHardwareMonitoredDatas);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void OnDataAvailable(object sender, List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData> newTemperatureSensorDatas)
        {
            // Copied to a local before the null check so an unsubscribe on another thread cannot
            // clear the delegate between the check and the call.
            var availableEventHandler = DataAvailable;
            if (newTemperatureSensorDatas.Count == 0)
            {
                return;
            }
            if (availableEventHandler == null)
            {
                return;
            }

            var args = new HardwareMonitorDataAvailableEventArgs();

            foreach (var data in newTemperatureSensorDatas)
            {
                // Each subscriber call sees copies, so the retrieved objects stay private to this
                // class.
                args.Data.Add((HMD) data.Clone());
            }

            if (args.Data.Count > 0)
            {
                availableEventHandler.Invoke(sender, args);
            }
        }

        /// <summary>
        /// The timer is the only managed resource released here. IsDisposed is set even when
        /// disposing is false, so a second call does nothing, and Status is reset only if a timer
        /// existed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    lock (m_resourceReadLocker)
                    {
                        if (m_hardwareMonitorTimer != null)
                        {
                            m_hardwareMonitorTimer.Stop();
                            m_hardwareMonitorTimer.Dispose();
                            m_hardwareMonitorTimer = null;

                            Status = Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Stop;
                        }
                    }
                }

                IsDisposed = true;
            }
        }

        /// <summary>
        /// Callers hold m_resourceReadLocker. The Elapsed handler is attached only when the timer
        /// is created, so repeated starts never add duplicate handlers; an existing timer is
        /// disabled first so the new Interval and Start restart the countdown.
        /// </summary>
        private void StartTimer(double newInterval)
        {
            if (m_hardwareMonitorTimer == null)
            {
                m_hardwareMonitorTimer = new Timer();
                m_hardwareMonitorTimer.Elapsed += new ElapsedEventHandler(HardwareMonitorTimer_Elapsed);
            }
            else
            {
                m_hardwareMonitorTimer.Enabled = false;
            }

            m_hardwareMonitorTimer.Interval = newInterval;
            m_hardwareMonitorTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer first means no new ticks are scheduled
        /// while reading and notifying. If a handler calls Stop on this thread, the re-entered lock
        /// lets it set Status to Stop, and the check after the event then leaves the timer off.
        /// </summary>
        private void HardwareMonitorTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer timer = null;
            var newDatas = new List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData>();

            timer = sender as Timer;
            if (timer == null)
            {
                return;
            }

            lock (m_resourceReadLocker)
            {
                timer.Stop();

                if (Status == Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Stop)
                {
                    return;
                }

                RetrieveHardwareMonitorData(ref newDatas);
                OnDataAvailable(this, newDatas);

                if (Status == Norrano.HardwareMonitor.Hardware.HardwareMonitorTimerStatus.Running)
                {
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// A non-empty SPIO result always wins, with underscores in titles turned into hyphens, for
        /// example "CPU_1" becoming "CPU-1". Only when SPIO returns nothing is the vendor fallback
        /// used, and its single "CPU" entry keeps its title unchanged. It takes the lock itself, so
        /// it can be called directly.
        /// </summary>
        public void RetrieveHardwareMonitorData(ref List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData> pCurrentHardwareMonitoredDatas)
        {
            if (pCurrentHardwareMonitoredDatas == null)
            {
                return;
            }

            if (pCurrentHardwareMonitoredDatas.Count > 0)
            {
                pCurrentHardwareMonitoredDatas.Clear();
            }

            lock (m_resourceReadLocker)
            {
                RetrieveHardwareMonitorData4SPIO(ref pCurrentHardwareMonitoredDatas);

                if (pCurrentHardwareMonitoredDatas.Count > 0)
                {
                    foreach (Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData data in pCurrentHardwareMonitoredDatas)
                    {
                        data.Title = data.Title.Replace("_", "-");
                    }

                    return;
                }

                RetrieveHardwareMonitorData4MSR(ref pCurrentHardwareMonitoredDatas);
            }
        }

        /// <summary>
        /// On the first call this creates the HardwareMonitorControl and initializes it for SPIO
        /// only when its SourceType isn't already SPIO. It asks only for SensorTypes.CPU data and
        /// adds clones to the caller's list, so the collection filled by the control is never
        /// handed out.
        /// </summary>
        private void RetrieveHardwareMonitorData4SPIO(ref List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData> pCurrentHardwareMonitoredDatas)
        {
            Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredDataCollection hardwareMonitoredDatas = null;

            if (pCurrentHardwareMonitoredDatas == null)
            {
                return;
            }

            if (pCurrentHardwareMonitoredDatas.Count > 0)
            {
                pCurrentHardwareMonitoredDatas.Clear();
            }

            if (m_hardwareMonitorManager == null)
            {
                m_hardwareMonitorManager = new Norrano.EnvironmentControl.HardwareMonitor.HardwareMonitorControl();

                if (m_hardwareMonitorManager.SourceType != Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitorSourceTypes.SPIO)
                {
                    m_hardwareMonitorManager.Initialize(Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitorSourceTypes.SPIO);
                }
            }

            hardwareMonitoredDatas = new Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredDataCollection();

            m_hardwareMonitorManager.GetCurrentMonitoredData(Norrano.EnvironmentControl.Common.HardwareMonitor.SensorTypes.CPU, ref hardwareMonitoredDatas);

            if (hardwareMonitoredDatas.Count == 0)
            {
                return;
            }

            foreach (Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData data in hardwareMonitoredDatas)
            {
                pCurrentHardwareMonitoredDatas.Add((Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData) data.Clone());
            }
        }

        /// <summary>
        /// Adds at most one Celsius temperature entry titled "CPU", and only for Intel or Amd
        /// processors. Any other vendor leaves the list empty, which makes Start return false when
        /// SPIO also found nothing.
        /// </summary>
        private void RetrieveHardwareMonitorData4MSR(ref List<Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData> pCurrentHardwareMonitoredDatas)
        {
            var cpuVendorType = Norrano.Processor.ProcessorVendors.unknown;
            var actualProcessorCount = 0U;
            var temperature = 0.0f;
            ushort deviceUUID = 514;

            if (pCurrentHardwareMonitoredDatas == null)
            {
                return;
            }

            if (pCurrentHardwareMonitoredDatas.Count > 0)
            {
                pCurrentHardwareMonitoredDatas.Clear();
            }

            Norrano.Processor.ProcessorInterpretor.GetProcessorManufacturerByPreparation(out cpuVendorType, out actualProcessorCount);

            switch (cpuVendorType)
            {
                case Norrano.Processor.ProcessorVendors.Intel:
                    // The value is stored as returned, and DetectionTime uses local time.
                    Norrano.HardwareMonitor.Hardware.Processor.IntelCPUHardwareMonitor.GetPackageTemperature(out temperature);

                    pCurrentHardwareMonitoredDatas.Add(
                        new Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData
                        {
                            Type = Norrano.EnvironmentControl.Common.HardwareMonitor.SensorTypes.Temperature,
                            Title = "CPU",
                            DeviceUUID = deviceUUID,
                            Value = temperature,
                            Unit = Norrano.Globalization.Temperature.TemperatureUnitConverter.CelsiusUnit,
                            DetectionTime = DateTime.Now,
                            DisplayItem = true
                        }
                    );
                    break;

                case Norrano.Processor.ProcessorVendors.Amd:
                    Norrano.HardwareMonitor.Hardware.Processor.AmdCPUHardwareMonitor.GetPackageTemperature(out temperature);

                    pCurrentHardwareMonitoredDatas.Add(
                        new Norrano.EnvironmentControl.Common.HardwareMonitor.HardwareMonitoredData
                        {
                            Type = Norrano.EnvironmentControl.Common.HardwareMonitor.SensorTypes.Temperature,
                            Title = "CPU",
                            DeviceUUID = deviceUUID,
                            Value = temperature,
                            Unit = Norrano.Globalization.Temperature.TemperatureUnitConverter.CelsiusUnit,
                            DetectionTime = DateTime.Now,
                            DisplayItem = true
                        }
                    );
                    break;
            }
        }

        #endregion
    }
}
