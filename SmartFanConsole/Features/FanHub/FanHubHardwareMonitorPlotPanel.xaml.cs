/*
 * A WPF panel that plots one fan hub's hardware monitor readings over time. Initialize binds the
 * hub, takes a first snapshot and resets the chart with it. After that, a DispatcherTimer polls
 * the hub and appends each converted reading, stamped with the current time. The timer is created
 * once in the constructor, started on Loaded and stopped on Unloaded or by StopTimer. Each tick
 * stops the timer while it polls and restarts it afterwards, so ticks never overlap.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using SmartFanConsole.Utilities;
using Norrano.SkinColor;
using Norrano.EnvironmentControl.Common.HardwareMonitor;


namespace SmartFanConsole.Features.FanHub
{
    /// <summary>
    /// Interaction logic for FanHubHardwareMonitorPlotPanel.xaml
    /// </summary>
    public partial class FanHubHardwareMonitorPlotPanel : UserControl
    {
        /// <summary>
        /// Bindable accent colour, with GuiAccentColors.Unknown as default.
        /// </summary>
        public static readonly DependencyProperty AccentColorProperty = DependencyProperty.Register("AccentColor",
            typeof(GuiAccentColors), typeof(FanHubHardwareMonitorPlotPanel), new UIPropertyMetadata(GuiAccentColors.Unknown));

        /// <summary>
        /// Bindable unit flag, with true as default.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register("IsMetric",
            typeof(bool), typeof(FanHubHardwareMonitorPlotPanel), new UIPropertyMetadata(true));


        /// <summary>
        /// Delay in milliseconds before the first tick after the first load.
        /// </summary>
        const int VAL_QUICK_SCANTIME = 500;
        /// <summary>
        /// Regular polling interval in seconds, assigned to ScanTimeInterval by the constructor.
        /// </summary>
        const int VAL_DEFAULT_SCANTIME = 5;


        private IFanControlHubBase m_fanControlHubManager;
        private DispatcherTimer m_hardwareMonitorDispatcherTimer;

       
        /// <summary>
        /// Constructor for this view
        /// </summary>
        public FanHubHardwareMonitorPlotPanel()
        {
            this.InitializeComponent();

            this.HasLoaded = false;
            this.ScanTimeInterval = TimeSpan.FromSeconds(VAL_DEFAULT_SCANTIME);
            this.QuickUpdateHardwareMonitorInfo = false;

            InitHardwareMonitorTimer(this.ScanTimeInterval);

            this.Loaded += FanHubHardwareMonitorPlotPanel_Loaded;
            this.Unloaded += FanHubHardwareMonitorPlotPanel_Unloaded;
        }


        public bool HasLoaded { get; protected set; }
        public uint DeviceSequenceID { get; protected set; }

        public GuiAccentColors AccentColor
        {
            get { return (GuiAccentColors)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }
        /// <summary>
        /// A zero value makes StartHardwareMonitorTimer refuse to start. A new value takes effect
        /// the next time the timer is started or the quick first tick ends.
        /// </summary>
        public TimeSpan ScanTimeInterval { get; set; }
        /// <summary>
        /// True while the pending tick is the shortened first one; that tick clears it.
        /// </summary>
        public bool QuickUpdateHardwareMonitorInfo { get; protected set; }

        public bool IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }


        /// <summary>
        /// Returns false if the hub is null, fails to initialize, the snapshot read fails or the
        /// snapshot converts to no data. Ticks only append, so the chart is reset only here.
        /// </summary>
        public bool Initialize(uint newDeviceSequenceID, IFanControlHubBase targetFanControlHubDevice)
        {
            bool bRet = false;
            List<HIDHardwareMonitorData> currentHIDHardwareMonitorDatas = null;


            this.DeviceSequenceID = newDeviceSequenceID;

            if (targetFanControlHubDevice == null)
            {
                return bRet;
            }


            this.m_fanControlHubManager = targetFanControlHubDevice;
            if (!this.m_fanControlHubManager.IsInitialized)
            {
                bRet = this.m_fanControlHubManager.Initialize();
            }
            else
            {
                bRet = true;
            }

            if (!bRet)
            {
                return bRet;
            }


            currentHIDHardwareMonitorDatas = new List<HIDHardwareMonitorData>();

            bRet = this.m_fanControlHubManager.GetHardwareMonitor(ref currentHIDHardwareMonitorDatas);
            if (!bRet)
            {
                return bRet; 
            }

            bRet = UpdateLineChart(true, currentHIDHardwareMonitorDatas);

            return bRet;
        }

        public bool StartTimer()
        {
            // Starts regular polling at ScanTimeInterval and leaves a running timer unchanged.
            return StartHardwareMonitorTimer(true);
        }

        public void StopTimer()
        {
            if (this.m_hardwareMonitorDispatcherTimer != null)
            {
                if (this.m_hardwareMonitorDispatcherTimer.IsEnabled)
                {
                    this.m_hardwareMonitorDispatcherTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Converts the raw readings, then either resets the chart with them or appends them. An
        /// empty conversion returns false and leaves the chart untouched.
        /// </summary>
        private bool UpdateLineChart(bool bInitializeData, List<HIDHardwareMonitorData> currentHIDHardwareMonitorDatas)
        {
            bool bRet = false;
            List<HardwareMonitoredData> newHardwareMonitoredDatas = null;

            
            newHardwareMonitoredDatas = new List<HardwareMonitoredData>();
            
            HIDDataConverter.To(currentHIDHardwareMonitorDatas, ref newHardwareMonitoredDatas);
            if (newHardwareMonitoredDatas.Count == 0)
            {
                return bRet; 
            }


            if (bInitializeData)
            {
                this.ucHardwareMonitorPlotModel.Reset();
                bRet = this.ucHardwareMonitorPlotModel.Initialize(newHardwareMonitoredDatas, DateTime.Now);
            }
            else
            {
                bRet = this.ucHardwareMonitorPlotModel.Add(newHardwareMonitoredDatas, DateTime.Now);
            }

            return bRet;
        }

        /// <summary>
        /// On the first load, the quick start is queued to run after this handler returns. Later
        /// loads start regular polling at once. Both paths leave an already running timer as it is.
        /// </summary>
        private void FanHubHardwareMonitorPlotPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.HasLoaded)
                {
                    this.HasLoaded = true;

                    App.Current.Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action
                        (
                        delegate()
                        {
                            StartHardwareMonitorTimer(false);
                        }
                        ));
                }
                else
                {
                    StartHardwareMonitorTimer(true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                StopHardwareMonitorTimer();
            }
        }

        private void FanHubHardwareMonitorPlotPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            StopHardwareMonitorTimer();
        }

        /// <summary>
        /// A second call returns early, so the Tick handler is attached only once.
        /// </summary>
        private bool InitHardwareMonitorTimer(TimeSpan newScanTime)
        {
            if (this.m_hardwareMonitorDispatcherTimer != null)
            {
                return true;
            }

            if (this.m_hardwareMonitorDispatcherTimer == null)
            {
                this.m_hardwareMonitorDispatcherTimer = new DispatcherTimer();
            }

            this.m_hardwareMonitorDispatcherTimer.Tick += new EventHandler(HardwareMonitorDispatcherTimer_Tick);
            
            this.m_hardwareMonitorDispatcherTimer.Interval = newScanTime;
        
            return true;
        }

        /// <summary>
        /// Acts only on a stopped timer. Regular mode uses ScanTimeInterval (5 s by default). Quick
        /// mode uses 500 ms and sets the flag so the first tick restores the regular interval.
        /// Returns true for an already running timer too, without changing its interval. Returns
        /// false if there is no timer or ScanTimeInterval is zero.
        /// </summary>
        private bool StartHardwareMonitorTimer(bool bRegularUpdate)
        {
            bool bRet = false;
            

            if (this.m_hardwareMonitorDispatcherTimer == null)
            {
                return bRet;
            }

            if (this.ScanTimeInterval == TimeSpan.Zero)
            {
                return bRet; 
            }


            bRet = true;

            if (!this.m_hardwareMonitorDispatcherTimer.IsEnabled)
            {
                if (bRegularUpdate)
                {
                    this.QuickUpdateHardwareMonitorInfo = false;
                    this.m_hardwareMonitorDispatcherTimer.Interval = this.ScanTimeInterval;
                }
                else
                {
                    this.QuickUpdateHardwareMonitorInfo = true;
                    this.m_hardwareMonitorDispatcherTimer.Interval = TimeSpan.FromMilliseconds(VAL_QUICK_SCANTIME);
                }

                this.m_hardwareMonitorDispatcherTimer.Start();
            }


            return bRet;
        }

        private void StopHardwareMonitorTimer()
        {
            if (this.m_hardwareMonitorDispatcherTimer != null)
            {
                if (this.m_hardwareMonitorDispatcherTimer.IsEnabled)
                {
                    this.m_hardwareMonitorDispatcherTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Reports false whenever ScanTimeInterval is zero, even if the timer is enabled.
        /// </summary>
        private bool CheckHardwareMonitorTimerRunning()
        {
            bool bRet = false;


            if (this.m_hardwareMonitorDispatcherTimer == null)
            {
                return bRet;
            }

            if (this.ScanTimeInterval == TimeSpan.Zero)
            {
                return bRet; 
            }


            bRet = this.m_hardwareMonitorDispatcherTimer.IsEnabled;

            return bRet;
        }

        /// <summary>
        /// The restart comes only after the poll and the chart update complete, so an exception
        /// leaves the timer stopped until it is started again. A quick first tick switches to
        /// ScanTimeInterval before that restart.
        /// </summary>
        private void HardwareMonitorDispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            List<HIDHardwareMonitorData> currentHIDHardwareMonitorDatas = null;
            DispatcherTimer currentDispatcherTimer = null;


            currentDispatcherTimer = sender as DispatcherTimer;
            if (currentDispatcherTimer == null)
            {
                return;
            }

            currentDispatcherTimer.Stop();


            if (this.QuickUpdateHardwareMonitorInfo)
            {
                this.QuickUpdateHardwareMonitorInfo = false;
                currentDispatcherTimer.Interval = this.ScanTimeInterval;
            }

    

            try
            {
                currentHIDHardwareMonitorDatas = new List<HIDHardwareMonitorData>();

                RetrieveHardwareMonitorDatas(ref currentHIDHardwareMonitorDatas);

                UpdateLineChart(false, currentHIDHardwareMonitorDatas);


                currentDispatcherTimer.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Clears the list first, so a missing or uninitialized hub returns it empty, and the chart
        /// update that follows adds nothing.
        /// </summary>
        private void RetrieveHardwareMonitorDatas(ref List<HIDHardwareMonitorData> pCurrentHIDHardwareMonitorDatas)
        {
            if (pCurrentHIDHardwareMonitorDatas == null)
            {
                return;
            }

            if (pCurrentHIDHardwareMonitorDatas.Count > 0)
            {
                pCurrentHIDHardwareMonitorDatas.Clear();
            }


            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            if (!this.m_fanControlHubManager.IsInitialized)
            {
                return;
            }

            this.m_fanControlHubManager.GetHardwareMonitor(ref pCurrentHIDHardwareMonitorDatas);
        }
    }
}
