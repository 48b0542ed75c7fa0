/*
 * Code-behind for a WPF user control that lets the user view and edit fan-hub cooling profiles and
 * push them to the hub hardware. Initialize binds an IFanControlHubBase device and fills the
 * advanced panel with fan titles, temperature-input titles and profile groups. Most later
 * operations rebuild a FanHubDeviceInfo from DeviceSequenceID and the hub's vendor, product and
 * counts. That key is passed to register classes that store per-fan SmartFanMultiCurveConfig
 * profiles per profile group, plus the currently selected group. Panel events (fan or temperature
 * selection, mode switch, Apply, group add/delete/import/export, double-clicks, calibration) read
 * or write those profiles, redraw the panel's charts, and send converted FanControlConfig data to
 * the hub. A dispatcher timer polls the hub's sensors every few seconds while the control is
 * loaded, and two mediators feed motherboard and graphics-card temperatures through DataAvailable
 * events marshalled to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;
using Norrano.Metro.SmartFan;
using Norrano.Metro.SmartFan.Controls;
using Norrano.Metro.SmartFan.Controls.Fan;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using Norrano.Xml;
using Norrano.HardwareMonitor.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware;
using Norrano.HardwareMonitor.Mediator.Hardware.GraphicsCard;
using Norrano.HardwareMonitor.Mediator.Hardware.Mainboard;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using SmartFanConsole.Utilities;

namespace SmartFanConsole.Features.FanHub
{
    /// <summary>
    /// FanHubAdvancedUserControl.xaml 的互動邏輯
    /// </summary>
    public partial class FanHubAdvancedUserControl : System.Windows.Controls.UserControl
    {
        #region Dependency Property
        /// <summary>
        /// The default value is true. The metadata registers no change callback, so setting the
        /// property runs no code in this class; it is only stored and read through the IsMetric
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register("IsMetric", typeof(bool), typeof(FanHubAdvancedUserControl), new UIPropertyMetadata(true));
        #endregion Dependency Property

        /// <summary>
        /// The hub device bound by Initialize. It is null until then, and many handlers return
        /// early while it is null. Once set, its Vendor, ProductID, FanControlCount and
        /// TemperatureInCount are read again on every call to build the profile key, rather than
        /// being cached.
        /// </summary>
        private IFanControlHubBase m_fanControlHubManager = null;

        /// <summary>
        /// Created once by the constructor with a three-second interval but not started. Loaded
        /// starts it, and Unloaded or dispatcher shutdown stops it. Its Tick runs on the dispatcher
        /// thread, so the panel can be updated directly inside the handler.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_hardwareMonitorDispatcherTimer = null;

        /// <summary>
        /// Created in the constructor and never replaced. Its DataAvailable event pushes
        /// motherboard temperatures to the panel, and its use flag is raised to UserInterface on
        /// Loaded and lowered to None on Unloaded or shutdown.
        /// </summary>
        private RegMotherboardMediator m_motherboardHardwareMonitorMediator = null;

        /// <summary>
        /// The graphics-card counterpart of the motherboard mediator, with the same lifetime, flag
        /// handling and DataAvailable path. It is also read once during Initialize to supply
        /// graphics-card temperature titles.
        /// </summary>
        private RegGraphicsCardMediator m_graphicsCardHardwareMonitorMediator = null;

        #region Properties
        /// <summary>
        /// Becomes true on the first Loaded event and stays true. It separates the first load from
        /// later reloads. The profile-group selection handler also checks it to decide whether to
        /// reprogram the hub or only redraw the chart.
        /// </summary>
        public bool HasLoaded
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set by Initialize before any validation, so it changes even when Initialize then fails.
        /// It is the first field of every FanHubDeviceInfo built here, so two hubs with the same
        /// vendor and product keep separate stored profiles only if their sequence IDs differ.
        /// </summary>
        public uint DeviceSequenceID
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is metric.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this is metric; otherwise, <c>false</c>.
        /// </value>
        public bool IsMetric
        {
            get
            {
                return (bool)this.GetValue(IsMetricProperty);
            }

            set
            {
                this.SetValue(IsMetricProperty, value);
            }
        }

        #endregion Properties

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FanHubAdvancedUserControl" /> class.
        /// </summary>
        public FanHubAdvancedUserControl()
        {
            // Loads the XAML first, so the named advanced panel and the event handlers wired in
            // markup exist before anything else in the constructor runs.
            this.InitializeComponent();

            Stopwatch stopwatch = null;
            HasLoaded = false;
            DeviceSequenceID = 0;

            // Each mediator's construction is timed and the elapsed milliseconds are written to
            // the console. The numbers go only to console output and do not affect behaviour.
            stopwatch = System.Diagnostics.Stopwatch.StartNew();
            InitMotherboardMediator();
            stopwatch.Stop();
            Console.WriteLine(string.Format("InitMotherboardMediator is spent {0} ms", stopwatch.ElapsedMilliseconds));

            // Restart sets the elapsed time back to zero and starts counting again, so the second
            // log line measures only the graphics-card mediator.
            stopwatch.Restart();
            InitGraphicsCardMediator();
            stopwatch.Stop();
            Console.WriteLine(string.Format("InitGraphicsCardMediator is spent {0} ms", stopwatch.ElapsedMilliseconds));

            // Only creates and configures the timer. Polling begins when Loaded calls
            // StartHardwareMonitorTimer, so no hub reads happen before the control is in the
            // visual tree.
            InitHardwareMonitorTimer(TimeSpan.FromSeconds(3));

            // Loaded and Unloaded can each fire more than once as the control enters and leaves
            // the visual tree. The handlers are written for repeated calls: they restart the timer
            // and re-set the mediator flags each time.
            this.Loaded += new RoutedEventHandler(FanHubAdvancedUserControl_Loaded);
            this.Unloaded += new RoutedEventHandler(FanHubAdvancedUserControl_Unloaded);
            // Gives the same timer-stop and flag-reset cleanup as Unloaded when the dispatcher
            // begins shutting down.
            this.Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);
        }
        #endregion Constructor

        /// <summary>
        /// Returns false and leaves the panel disabled in any of these cases: the hub cannot be
        /// initialized, it has zero fan controls, no profile groups are stored, or either title
        /// list is empty. The checks run in that order, so a hub with no fans fails before any
        /// stored data is read. On success the panel receives the model name, the fan list with the
        /// first fan selected, the temperature inputs and the groups.
        /// </summary>
        public bool Initialize(uint newDeviceSequenceID, string newDeviceModel, IFanControlHubBase targetFanControlHubDevice)
        {
            bool bSuccess = false;
            List<UserControlData> currentFanTitles = null;
            List<UserControlData> currentTmpInputTitles = null;
            List<UserControlData> currentFanHubProfileGroupInfos = null;

            // Assigned before the null check, because the profile-group lookup later in this
            // method builds its key from this value.
            DeviceSequenceID = newDeviceSequenceID;

            // A null device returns false without touching m_fanControlHubManager, so a previously
            // bound hub stays bound.
            if (targetFanControlHubDevice == null)
            {
                return bSuccess;
            }

            m_fanControlHubManager = targetFanControlHubDevice;

            // The hub is initialized only if it reports that it is not initialized yet. Calling
            // this method again with an already-initialized hub skips straight to the checks
            // below.
            if (!m_fanControlHubManager.IsInitialized)
            {
                bSuccess = m_fanControlHubManager.Initialize();
            }
            else
            {
                bSuccess = true;
            }

            if (!bSuccess)
            {
                return bSuccess;
            }

            // With zero fan controls there is nothing to configure, so the panel is disabled. No
            // profile or title data is read.
            if (m_fanControlHubManager.FanControlCount == 0)
            {
                this.ucSmartFanProductViewAdvancedPanel.IsEnabled = false;
                bSuccess = false;
                return bSuccess;
            }

            if (true)
            {
                currentFanHubProfileGroupInfos = new List<UserControlData>();

                // This call clears the list and then fills it from the stored group map with the
                // current selection marked. Any failure inside it leaves the list empty, and an
                // empty list disables the panel here.
                RetrieveUserControlData4FanHubProfileGroup(ref currentFanHubProfileGroupInfos);

                if (currentFanHubProfileGroupInfos.Count == 0)
                {
                    this.ucSmartFanProductViewAdvancedPanel.IsEnabled = false;
                    bSuccess = false;
                    return bSuccess;
                }
            }

            currentFanTitles = new List<UserControlData>();
            currentTmpInputTitles = new List<UserControlData>();

            if (true)
            {
                // Fan titles come only from the hub's own sensors. Temperature titles are
                // collected from the motherboard, the hub and the graphics card. The panel needs
                // at least one of each, because a profile binds one fan to one temperature input.
                RetrieveTitleFromRelatedDevices(ref currentFanTitles, ref currentTmpInputTitles);

                if (currentFanTitles.Count == 0 || currentTmpInputTitles.Count == 0)
                {
                    this.ucSmartFanProductViewAdvancedPanel.IsEnabled = false;
                    bSuccess = false;
                    return bSuccess;
                }
            }

            // Index 0 exists because the empty case returned above. Marking the first fan tells
            // the panel which fan to show first.
            currentFanTitles[0].IsSelected = true;


            // The panel's own InitializeConfig result decides the return value. A false result
            // disables the panel in the same way as the earlier checks.
            bSuccess = this.ucSmartFanProductViewAdvancedPanel.InitializeConfig(
                newDeviceModel,
                currentFanTitles, currentTmpInputTitles, currentFanHubProfileGroupInfos);

            if (!bSuccess)
            {
                this.ucSmartFanProductViewAdvancedPanel.IsEnabled = false;
                return bSuccess;
            }

            return bSuccess;
        }

        public void Refresh()
        {

        }

        #region User Control Events
        /// <summary>
        /// On the first load it only marks HasLoaded, starts polling and raises the mediator flags.
        /// On later loads it first redraws the chart for the fan the panel already has selected, so
        /// stored profile changes made while the control was unloaded appear, then it runs the same
        /// start-up steps.
        /// </summary>
        private void FanHubAdvancedUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.HasLoaded)
            {
                //First Time Called

                this.HasLoaded = true;

                StartHardwareMonitorTimer();
                ChangeUseFlag4MotherboardMediator(HardwareMonitorUseFlags.UserInterface);
                ChangeUseFlag4GraphicsCardMediator(HardwareMonitorUseFlags.UserInterface);
            }
            else
            {
                //Second Time Called...

                SetupLineChart(this.ucSmartFanProductViewAdvancedPanel.FanControlIndex);

                StartHardwareMonitorTimer();
                ChangeUseFlag4MotherboardMediator(HardwareMonitorUseFlags.UserInterface);
                ChangeUseFlag4GraphicsCardMediator(HardwareMonitorUseFlags.UserInterface);
            }
        }

        /// <summary>
        /// Reverses what Loaded started. The timer stops, and each mediator is passed None.
        /// HardwareMonitorUseFlagRule decides the resulting flag, so other users of a mediator can
        /// keep their own flag bits.
        /// </summary>
        private void FanHubAdvancedUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            StopHardwareMonitorTimer();
            ChangeUseFlag4MotherboardMediator(HardwareMonitorUseFlags.None);
            ChangeUseFlag4GraphicsCardMediator(HardwareMonitorUseFlags.None);
        }

        /// <summary>
        /// Runs the same cleanup as Unloaded when the dispatcher shuts down.
        /// </summary>
        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            StopHardwareMonitorTimer();
            ChangeUseFlag4MotherboardMediator(HardwareMonitorUseFlags.None);
            ChangeUseFlag4GraphicsCardMediator(HardwareMonitorUseFlags.None);
        }


        /// <summary>
        /// The redraw is queued with BeginInvoke at Normal priority instead of running inline. It
        /// therefore runs after the current selection-change handling finishes. The boolean result
        /// is captured but not acted on.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_FanControlIndexChanged(object sender, FanControlIndexChangedEventArgs e)
        {
            bool bSuccess = false;

            // SetupLineChart(int) reads the stored profile of the newly selected fan in the
            // current group and redraws both charts from it.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                bSuccess = SetupLineChart(e.NewIndex);
            }));
        }

        /// <summary>
        /// When the user picks a new temperature input, it reads the selected fan's stored profile
        /// in the current group, switches its input, converts the active mode's settings to a
        /// FanControlConfig, sends it to the hub, and only then saves the profile. A failed hub
        /// write leaves the stored profile unchanged. For example, if the stored selection is 2 and
        /// the new index is also 2, it returns without any hardware or store write.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_TemperatureInputIndexChanged(object sender, TemperatureInputIndexChangedEventArgs e)
        {
            bool bSuccess = false;
            FanHubDeviceInfo currentHidInfo = null;
            int fanControlIndex = 0;
            uint currentGroupIndex = 0;
            SmartFanMultiCurveConfig newSmartFanMultiCurveConfig = null;
            bool bIsProfileGroupIndexChanged = false;
            FanControlConfig newFanControlConfig = null;

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            // Builds the store key from the sequence ID and the hub's live properties. A null
            // result means no key could be formed, and the handler stops.
            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            // The stored current-group index decides which group's profile is edited. The group
            // shown in the combo box is not consulted directly.
            bSuccess = RetrieveGroupSelection(currentHidInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return;
            }

            // The fan index comes from the panel's current selection at the time of the event, not
            // from the event arguments.
            fanControlIndex = this.ucSmartFanProductViewAdvancedPanel.FanControlIndex;

            newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

            bSuccess = RetrieveSmartFanProfile(fanControlIndex, currentGroupIndex, ref newSmartFanMultiCurveConfig, out bIsProfileGroupIndexChanged);

            if (!bSuccess)
            {
                return;
            }

            // An unchanged selection ends the handler, so no hardware write or profile save
            // happens.
            if (newSmartFanMultiCurveConfig.TemperatureInputSelection == e.NewIndex)
            {
                return;
            }

            // Only the temperature input changes. The stored mode and both curve configs keep
            // their stored values.
            newSmartFanMultiCurveConfig.TemperatureInputSelection = e.NewIndex;

            newFanControlConfig = new FanControlConfig();

            // The same mode mapping is used throughout this class: FixedMode sends
            // FixedModeConfig, and Disable, SmartMode or any other value sends SmartModeConfig. In
            // both branches the new temperature input is combined into the hardware config.
            switch (newSmartFanMultiCurveConfig.Mode)
            {
                case FanConfigMode.FixedMode:
                    bSuccess = HIDDataConverter.To(
                        newSmartFanMultiCurveConfig.FixedModeConfig,
                        newSmartFanMultiCurveConfig.TemperatureInputSelection,
                        ref newFanControlConfig);
                    break;
                case FanConfigMode.Disable:
                case FanConfigMode.SmartMode:
                default:
                    bSuccess = HIDDataConverter.To(
                        newSmartFanMultiCurveConfig.SmartModeConfig,
                        newSmartFanMultiCurveConfig.TemperatureInputSelection,
                        ref newFanControlConfig);
                    break;
            }

            if (!bSuccess)
            {
                return;
            }

            // The hub is programmed before the profile is saved, so the store never records a
            // selection the hardware rejected.
            bSuccess = m_fanControlHubManager.Set(fanControlIndex, newFanControlConfig);

            if (!bSuccess)
            {
                return;
            }

            // Writes the whole updated config for this fan back into the same group it was read
            // from.
            bSuccess = Save2Profile(fanControlIndex, currentHidInfo, currentGroupIndex, newSmartFanMultiCurveConfig);
        }

        /// <summary>
        /// Entry point used by selection changes and reloads. It builds the device key from the
        /// bound hub and delegates; it returns false when no hub is bound or no key can be formed.
        /// </summary>
        private bool SetupLineChart(int fanControlIndex)
        {
            bool bSuccess = false;
            FanHubDeviceInfo currentHidInfo = null;

            if (this.m_fanControlHubManager == null)
            {
                return bSuccess;
            }

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return bSuccess;
            }

            bSuccess = SetupLineChart(currentHidInfo, fanControlIndex);
            return bSuccess;
        }

        /// <summary>
        /// Rejects a key whose vendor, product or counts are zero, then looks up the stored current
        /// group. It then draws that group's profile for the given fan.
        /// </summary>
        private bool SetupLineChart(FanHubDeviceInfo sourceFanHubDeviceInfo, int fanControlIndex)
        {
            bool bSuccess = false;
            uint currentGroupIndex = 0;

            // A zero in any of these four fields marks the key unusable. The same four-field test
            // guards most methods in this class that touch stored profiles.
            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            // A failed read of the selection stops the redraw, and the chart keeps its previous
            // contents.
            bSuccess = RetrieveGroupSelection(sourceFanHubDeviceInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            bSuccess = SetupLineChart(fanControlIndex, currentGroupIndex);

            return bSuccess;
        }

        /// <summary>
        /// Reads one fan's profile from the given group. It pushes the temperature input to the
        /// panel, draws the smart curve and the fixed-mode view, stores the group as current if it
        /// differs, refreshes the calibration list and sets the mode. The returned value is the
        /// result of DisplayCalibrationListView. The results of the two chart writers and of
        /// ChangeGroupSelection do not change it.
        /// </summary>
        private bool SetupLineChart(int fanControlIndex, uint fanHubGroupIndex)
        {
            bool bSuccess = false;
            uint currentGroupIndex = 0;
            int currentFanControlIndex = 0;
            SmartFanMultiCurveConfig currentSmartFanMultiCurveConfig = null;
            bool bCurrentGroupIndexChanged = false;


            try
            {
                currentFanControlIndex = fanControlIndex;
                currentGroupIndex = fanHubGroupIndex;

                currentSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                // Also reports whether the requested group differs from the stored current group.
                // That flag decides whether the selection is rewritten below.
                bSuccess = RetrieveSmartFanProfile(currentFanControlIndex, currentGroupIndex, ref currentSmartFanMultiCurveConfig, out bCurrentGroupIndexChanged);

                if (!bSuccess)
                {
                    return bSuccess;
                }

                // Sets the panel's temperature-input index before the curves are drawn, so both
                // curves are shown alongside the input that profile uses.
                this.ucSmartFanProductViewAdvancedPanel.TemperatureInputIndex = currentSmartFanMultiCurveConfig.TemperatureInputSelection;

                SetupLineChart4SmartMode(currentFanControlIndex, currentSmartFanMultiCurveConfig.SmartModeConfig);

                SetupLineChart4FixedMode(currentFanControlIndex, currentSmartFanMultiCurveConfig.FixedModeConfig);

                // Example: the stored current group is 0 and the caller asks for group 2, so the
                // flag is true and 2 is written as the current group. Later reads that use the
                // stored selection then see group 2.
                if (bCurrentGroupIndexChanged)
                {
                    bSuccess = ChangeGroupSelection(currentGroupIndex);
                }

                // Reloads the calibration table for the same fan, so it matches the fan whose
                // curves were just drawn.
                bSuccess = DisplayCalibrationListView(currentFanControlIndex);

                // Only two panel modes exist here. A stored Disable mode, or any value other than
                // FixedMode, is shown as Smart.
                switch (currentSmartFanMultiCurveConfig.Mode)
                {
                    case FanConfigMode.FixedMode:
                        this.ucSmartFanProductViewAdvancedPanel.SettingMode = FanSettingModes.Fixed;
                        break;
                    case FanConfigMode.Disable:
                    case FanConfigMode.SmartMode:
                    default:
                        this.ucSmartFanProductViewAdvancedPanel.SettingMode = FanSettingModes.Smart;
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            
            return bSuccess;
        }

        /// <summary>
        /// Converts the smart-mode config into a list of chart points and writes them to the
        /// panel's smart curve. An empty conversion returns false without touching the chart.
        /// Exceptions are logged and turned into false, so a bad profile cannot break the caller's
        /// redraw sequence.
        /// </summary>
        private bool SetupLineChart4SmartMode(int fanControlIndex, SmartFanControlConfig newSmartFanControlConfig)
        {
            bool bSuccess = false;
            List<Point> newWorkloadTemperaturePairData = null;

            try
            {
                newWorkloadTemperaturePairData = new List<Point>();

                // The boolean argument is passed as false in this direction. The Apply handler
                // performs the reverse conversion from points and a case-sensor value back to a
                // config.
                WorkloadTemperaturePairConverter.To(
                    newSmartFanControlConfig,
                    false,
                    ref newWorkloadTemperaturePairData);

                // With no points there is nothing to draw, so the previous curve stays on the
                // panel.
                bSuccess = newWorkloadTemperaturePairData.Count > 0;

                if (!bSuccess)
                {
                    return bSuccess;
                }

                bSuccess = this.ucSmartFanProductViewAdvancedPanel.Write4SmartMode(newWorkloadTemperaturePairData);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
           
            return bSuccess;
        }

        /// <summary>
        /// Draws the fixed-mode view from the fan's stored calibration data. Fans without
        /// calibration data return false and leave the view unchanged. The default speed and the
        /// max/min PWM data indices come from the calibration range at the profile's StartPWM. A
        /// non-zero stored FanSpeed replaces the default speed. The lowest calibrated speed sets
        /// the lower limit shown.
        /// </summary>
        private bool SetupLineChart4FixedMode(int fanControlIndex, SmartFanControlConfig newSmartFanControlConfig)
        {
            bool bSuccess = false;
            FanHubSpeedDataRegistry speedDataRegistry = null;
            FanHubDeviceInfo retrieveHidInfo = null;
            List<FanSpeedData> newFanSpeedList = null;
            FanSpeedDataCollection newFanSpeedCollection = null;
            int startFanControlIndex = 0;
            int fanSpeed = 0;
            int maxPwmDataIndex = 0;
            int minPwmDataIndex = 0;
            int currentMinFanSpeed = 0;

            if (this.m_fanControlHubManager == null)
            {
                return bSuccess;
            }

            try
            {
                FanHubDeviceInfoConverter.To(
                    this.DeviceSequenceID,
                    this.m_fanControlHubManager.Vendor,
                    this.m_fanControlHubManager.ProductID,
                    (uint)this.m_fanControlHubManager.FanControlCount,
                    (uint)this.m_fanControlHubManager.TemperatureInCount,
                    ref retrieveHidInfo);

                if (retrieveHidInfo == null)
                {
                    return bSuccess;
                }

                // The speed-data store is keyed by product name, device name and the device info.
                // The finally block disposes it on every path after construction, including the
                // early return below.
                speedDataRegistry = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, retrieveHidInfo);

                // Missing calibration data for this fan ends the method before any read.
                if (!speedDataRegistry.IsExist(fanControlIndex))
                {
                    return bSuccess;
                }

                newFanSpeedList = new List<FanSpeedData>();

                speedDataRegistry.Read(fanControlIndex, ref newFanSpeedList);

                newFanSpeedCollection = new FanSpeedDataCollection();

                foreach (FanSpeedData newFanSpeedData in newFanSpeedList)
                {
                    newFanSpeedCollection.Add((FanSpeedData)newFanSpeedData.Clone());
                }

                // For example, if the range lookup yields a speed of 1200 and the profile's
                // FanSpeed is 900, the view shows 900. If FanSpeed is 0, the view shows 1200.
                FanSpeedDataParser.GetRange(
                    newSmartFanControlConfig.FanConfig.StartPWM,
                    newFanSpeedCollection,
                    out fanSpeed,
                    out maxPwmDataIndex,
                    out minPwmDataIndex);

                // A FanSpeed of zero means no explicit speed has been stored, so the value derived
                // from StartPWM is kept.
                if (newSmartFanControlConfig.FanConfig.FanSpeed != 0)
                {
                    fanSpeed = newSmartFanControlConfig.FanConfig.FanSpeed;
                }

                // The lower limit comes from the same cloned calibration collection that was used
                // for the range lookup.
                FanSpeedDataParser.GetLowerLimitFanSpeed(newFanSpeedCollection, out currentMinFanSpeed);

                // startFanControlIndex is never reassigned, so the panel always receives 0 for
                // that argument.
                bSuccess = this.ucSmartFanProductViewAdvancedPanel.Write4FixedMode(
                    fanSpeed,
                    currentMinFanSpeed,
                    maxPwmDataIndex,
                    minPwmDataIndex,
                    startFanControlIndex);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                // Disposal is in finally, so an exception during the read or parse still releases
                // the store.
                if (speedDataRegistry != null)
                {
                    speedDataRegistry.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Redraws only the fixed-mode view for one fan, using its profile in the stored current
        /// group. It is called after the calibration dialog closes, so newly written calibration
        /// data changes the range and lower limit shown.
        /// </summary>
        private void SetupLineChart4FixedMode(int fanControlIndex)
        {
            FanHubDeviceInfo currentHidInfo = null;
            uint currentGroupIndex = 0;
            int currentFanControlIndex = 0;
            SmartFanMultiCurveConfig newSmartFanMultiCurveConfig = null;
            bool bCurrentGroupIndexChanged = false;

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            if (!RetrieveGroupSelection(currentHidInfo, out currentGroupIndex))
            {
                return;
            }

            currentFanControlIndex = fanControlIndex;

            newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

            // The boolean result of this read is not checked before the fixed-mode config is used
            // below.
            RetrieveSmartFanProfile(
                currentFanControlIndex, 
                currentGroupIndex, 
                ref newSmartFanMultiCurveConfig, 
                out bCurrentGroupIndexChanged);

            SetupLineChart4FixedMode(currentFanControlIndex, newSmartFanMultiCurveConfig.FixedModeConfig);
        }

        /// <summary>
        /// Switches a fan between Fixed and Smart. It stores the new mode in the fan's profile in
        /// the current group, then programs the hub with the matching sub-config and the stored
        /// temperature input. For example, if the stored mode is FixedMode and Smart is chosen, the
        /// profile becomes SmartMode and SmartModeConfig is sent. If Fixed is chosen again, nothing
        /// is written.
        /// </summary>
        private bool SetupFanControlAndProfile(int fanControlIndex, FanSettingModes newFanSettingMode)
        {
            bool bSuccess = false;
            FanHubDeviceInfo currentHidInfo = null;
            uint currentGroupIndex = 0;
            SmartFanMultiCurveConfig newSmartFanMultiCurveConfig = null;

            if (this.m_fanControlHubManager == null)
            {
                return bSuccess;
            }

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return bSuccess;
            }

            bSuccess = RetrieveGroupSelection(currentHidInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

            // Fills the config with the stored profile and, on success, writes back the new mode.
            // It returns false when the mode is already the requested one, and this method then
            // stops before any hardware write.
            bSuccess = ChangeMode2Profile(fanControlIndex, currentHidInfo, currentGroupIndex, newFanSettingMode, ref newSmartFanMultiCurveConfig);

            if (!bSuccess)
            {
                return bSuccess;
            }

            // Fixed sends FixedModeConfig. Smart, Unknown or any other value sends
            // SmartModeConfig.
            switch (newFanSettingMode)
            {
                case FanSettingModes.Fixed:
                    bSuccess = SetupFanControl(
                            fanControlIndex,
                            newSmartFanMultiCurveConfig.FixedModeConfig,
                            newSmartFanMultiCurveConfig.TemperatureInputSelection);
                    break;
                case FanSettingModes.Smart:
                case FanSettingModes.Unknown:
                default:
                    bSuccess = SetupFanControl(
                            fanControlIndex,
                            newSmartFanMultiCurveConfig.SmartModeConfig,
                            newSmartFanMultiCurveConfig.TemperatureInputSelection);
                    break;
            }

            return bSuccess; 
        }

        /// <summary>
        /// Mode-selection events that do not carry the
        /// FanSettingModeSelectionChangedRoutedEventArgs payload are ignored.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_FanSettingModeSelectionChanged(object sender, RoutedEventArgs e)
        {
            FanSettingModeSelectionChangedRoutedEventArgs newEventArgs = null;

            newEventArgs = (e as FanSettingModeSelectionChangedRoutedEventArgs);

            if (newEventArgs == null)
            {
                return;
            }

            SetupFanControlAndProfile(this.ucSmartFanProductViewAdvancedPanel.FanControlIndex, newEventArgs.NewMode);

            // ResetStatus runs whatever the mode change returned, including when the mode was
            // unchanged and nothing was written.
            this.ucSmartFanProductViewAdvancedPanel.ResetStatus();
        }

        /// <summary>
        /// 顯示校正用之List View
        /// </summary>
        /// <returns>bool</returns>
        private bool DisplayCalibrationListView(int fanControlIndex)
        {
            // Fills the panel's calibration table for one fan. It reads the stored speed data,
            // falls back to a generated zero set when there is none, converts it to left/right
            // pairs and passes them to the panel. The returned value is the panel's InitializeData
            // result.
            bool bSuccess = false;
            List<FanSpeedData> newFanSpeedList = null;
            FanHubSpeedDataRegistry speedDataRegistry = null;
            FanHubDeviceInfo retrieveHidInfo = null;
            List<TestDataPair> newTestDataPairList = null;

            FanHubDeviceInfoConverter.To(
                this.DeviceSequenceID,
                this.m_fanControlHubManager.Vendor,
                this.m_fanControlHubManager.ProductID,
                (uint)this.m_fanControlHubManager.FanControlCount,
                (uint)this.m_fanControlHubManager.TemperatureInCount,
                ref retrieveHidInfo);

            if (retrieveHidInfo == null)
            {
                return bSuccess;
            }

            speedDataRegistry = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, retrieveHidInfo);

            newFanSpeedList = new List<FanSpeedData>();

            // A failed read and an empty result are handled the same way, so uncalibrated fans
            // still get a table.
            bSuccess = speedDataRegistry.Read(fanControlIndex, ref newFanSpeedList);

            // 如果沒有校正，補零
            if (!bSuccess || newFanSpeedList.Count == 0)
            {
                FanSpeedDataParser.GenerateZero(ref newFanSpeedList);
            }

            // The store is released as soon as the data is in memory, before the list conversion
            // and panel update.
            if (speedDataRegistry != null)
            {
                speedDataRegistry.Dispose();
            }

            speedDataRegistry = null;

            newTestDataPairList = new List<TestDataPair>();

            // Each resulting pair's LeftValue and RightValue are what the double-click handler
            // later logs as workload and fan speed and passes to the fixed-PWM dialog.
            TestDataPairConverter.ToTestDataPair(
                newFanSpeedList,
                ref newTestDataPairList);

            bSuccess = this.ucSmartFanProductViewAdvancedPanel.InitializeData(newTestDataPairList);

            return bSuccess;
        }

        /// <summary>
        /// A double-click on a calibration row opens the fixed-PWM dialog for the selected fan,
        /// seeded with that row's values. Events without a TestDataPairRoutedEventArgs payload are
        /// ignored.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_FanTestResultBoxMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            TestDataPairRoutedEventArgs newEventArgs = null;
            int fanControlIndex = 0;
            int temperatureInputIndex = 0;

            newEventArgs = (e as TestDataPairRoutedEventArgs);

            if (newEventArgs == null)
            {
                return;
            }

            Console.WriteLine("workload={0}, fanspeed={1}", newEventArgs.NewData.LeftValue, newEventArgs.NewData.RightValue);

            // Rows whose LeftValue lies outside 0 to 100 are ignored. For example, 150 returns
            // here and 60 opens the dialog.
            if (newEventArgs.NewData.LeftValue < 0 || newEventArgs.NewData.LeftValue > 100)
            {
                return;
            }

            fanControlIndex = this.ucSmartFanProductViewAdvancedPanel.FanControlIndex;
            temperatureInputIndex = this.ucSmartFanProductViewAdvancedPanel.TemperatureInputIndex;

            ShowFanFixPwmDialog(this.DeviceSequenceID, fanControlIndex, newEventArgs.NewData);
        }

        /// <summary>
        /// Handles a new profile-group choice. It syncs the current-profile store with that group,
        /// redraws the chart for the selected fan from the group (which also stores it as current
        /// when it changed), and, once the control has loaded, reprograms every fan from the group.
        /// Each step that fails is only logged to the console.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ProfileGroupComboBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChangedEventArgs newEventArgs = null;
            UserControlData newUserControlData = null;
            FanHubDeviceInfo currentHidInfo = null;
            uint newGroupIndex = 0;
            int fanControlIndex = 0;

            newEventArgs = (e as SelectionChangedEventArgs);

            if (newEventArgs == null || newEventArgs.AddedItems.Count == 0)
            {
                return;
            }

            newUserControlData = (newEventArgs.AddedItems[0] as UserControlData);

            if (newUserControlData == null)
            {
                return;
            }

            // The chosen item's Index is the group index used by the profile store. Only the first
            // added item is used.
            newGroupIndex = (uint)newUserControlData.Index;
            fanControlIndex = this.ucSmartFanProductViewAdvancedPanel.FanControlIndex;

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }



            // A failed sync does not stop the handler; the chart and hardware steps below still
            // run.
            if (!SyncProfileWithCurrent(currentHidInfo, newGroupIndex))
            {
                Console.WriteLine("Profile Sync is failed with CurrentObject.");
            }

            // SetupLineChart writes the new group as the stored current group when it differs.
            // RetrieveSmartFanProfile below reads profiles of the stored current group, so the
            // hardware push depends on this call running first.
            if (SetupLineChart(fanControlIndex, newGroupIndex))
            {
                // Before the first Loaded event the selection only redraws the chart; the hub is
                // not reprogrammed.
                if (this.HasLoaded)
                {
                    List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();

                    // Reads one config per fan from the stored current group. A failed read for
                    // any fan empties the list, and SetupFanControl then returns false at once.
                    RetrieveSmartFanProfile(currentHidInfo, ref newSmartFanMultiCurveConfigs);

                    if (!SetupFanControl(newSmartFanMultiCurveConfigs))
                    {
                        Console.WriteLine("SetupFanControl is failed.");
                    }
                }
            }
            else
            {
                Console.WriteLine("SetupLineChart is failed.");
            }
        }

        /// <summary>
        /// The add button carries the previously selected group as the removed item and the new
        /// group as the added item. The old group's per-fan profiles are copied into the new group
        /// index, and the new group is then recorded in the group map. For example, with old index
        /// 0 and new index 3, group 0's profiles are written under group 3.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ProfileGroupComboBoxAddButtonClick(object sender, RoutedEventArgs e)
        {
            AddButtonClickRoutedEventArgs newEventArgs = null;
            FanHubDeviceInfo currentHidInfo = null;
            UserControlData newUserControlData = null;
            UserControlData oldUserControlData = null;

            // The typed arguments are read from e.OriginalSource, not from e itself.
            newEventArgs = (e.OriginalSource as AddButtonClickRoutedEventArgs);

            if (newEventArgs == null)
            {
                return;
            }

            // Both the old and the new group are needed for the copy, so an event missing either
            // is ignored.
            if (newEventArgs.AddedItems.Count == 0 || newEventArgs.RemovedItems.Count == 0)
            {
                return;
            }

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            newUserControlData = newEventArgs.AddedItems[0];
            oldUserControlData = newEventArgs.RemovedItems[0];

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            Console.WriteLine("save to new profile");

            // CloneProfile returns false when the two indices are equal, when the source group
            // cannot be read, or when any fan's profile write fails.
            if (!CloneProfile(currentHidInfo, (uint)oldUserControlData.Index, (uint)newUserControlData.Index))
            {
                // Setting Handled to false lets the routed event continue to other handlers. The
                // group is not added to the map.
                e.Handled = false;
                return;
            }

            // Only reached after a successful copy, so the map never lists a group whose profiles
            // were not created here.
            AddFanHubProfileGroup(currentHidInfo, newUserControlData);
        }

        /// <summary>
        /// Deletes a group: its stored profiles are removed first, then its map entry. A failed
        /// profile delete leaves the map unchanged and clears Handled.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ProfileGroupComboBoxDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            DeleteButtonClickRoutedEventArgs newEventArgs = null;
            FanHubDeviceInfo currentHidInfo = null;
            UserControlData removedUserControlData = null;

            newEventArgs = (e.OriginalSource as DeleteButtonClickRoutedEventArgs);

            if (newEventArgs == null)
            {
                return;
            }

            if (newEventArgs.RemovedItems.Count == 0)
            {
                return;
            }

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            removedUserControlData = newEventArgs.RemovedItems[0];

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            Console.WriteLine("save to new profile");

            // DeleteProfile first checks that the group's profiles can be read, so deleting a
            // group with no readable profiles fails here.
            if (!DeleteProfile(currentHidInfo, (uint)removedUserControlData.Index))
            {
                e.Handled = false;
                return;
            }

            RemoveFanHubProfileGroup(currentHidInfo, removedUserControlData);
        }

        /// <summary>
        /// Writes every fan's profile from the stored current group to the chosen file as one list.
        /// A missing payload or a blank file name clears Handled and writes nothing. An empty
        /// profile read also writes nothing.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ProfileGroupComboBoxExportButtonClick(object sender, RoutedEventArgs e)
        {
            ExportButtonClickRoutedEventArgs newEventArgs = null;
            List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs = null;
            FanHubDeviceInfo currentHidInfo = null;

            newEventArgs = (e as ExportButtonClickRoutedEventArgs);

            // A whitespace-only name such as three spaces is rejected here as well as a null or
            // empty one.
            if (newEventArgs == null || string.IsNullOrEmpty(newEventArgs.FileName) || string.IsNullOrWhiteSpace(newEventArgs.FileName))
            {
                e.Handled = false;
                return;
            }

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            newSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();

            // The list holds configs for all fans or none: one failed fan read empties it, and the
            // empty check below then stops the export.
            RetrieveSmartFanProfile(currentHidInfo, ref newSmartFanMultiCurveConfigs);

            if (newSmartFanMultiCurveConfigs.Count == 0)
            {
                return;
            }

            // The file holds the same list type the import handler reads, so an exported file can
            // be imported without conversion.
            GenericConfigurationFile<List<SmartFanMultiCurveConfig>> fileConfigurationManager = new GenericConfigurationFile<List<SmartFanMultiCurveConfig>>(newEventArgs.FileName);

            fileConfigurationManager.Write(newSmartFanMultiCurveConfigs);
        }

        /// <summary>
        /// Imports a profile list from a file into the stored current group. It saves each entry
        /// under the fan index equal to its list position, redraws the selected fan, and programs
        /// the hub. For example, a file with 4 configs on a 3-fan hub saves 4 entries but programs
        /// only fans 0 to 2.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ProfileGroupComboBoxImportButtonClick(object sender, RoutedEventArgs e)
        {
            ImportButtonClickRoutedEventArgs newEventArgs = null;
            List<SmartFanMultiCurveConfig> destinationSmartFanMultiCurveConfigs = null;
            int fanControlIndex = 0;
            FanHubDeviceInfo currentHidInfo = null;

            newEventArgs = (e as ImportButtonClickRoutedEventArgs);

            if (newEventArgs == null)
            {
                return;
            }

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            Console.WriteLine("File Name = {0}", newEventArgs.FileName);

            GenericConfigurationFile<List<SmartFanMultiCurveConfig>> fileConfigurationManager = new GenericConfigurationFile<List<SmartFanMultiCurveConfig>>(newEventArgs.FileName);

            destinationSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();

            // A file that cannot be read, or that contains no configs, ends the import before
            // anything is written.
            if (!fileConfigurationManager.Read(ref destinationSmartFanMultiCurveConfigs) || destinationSmartFanMultiCurveConfigs.Count == 0)
            {
                return;
            }

            FanHubDeviceInfoConverter.To(
                        this.DeviceSequenceID,
                        this.m_fanControlHubManager.Vendor,
                        this.m_fanControlHubManager.ProductID,
                        (uint)this.m_fanControlHubManager.FanControlCount,
                        (uint)this.m_fanControlHubManager.TemperatureInCount,
                        ref currentHidInfo);

            if (currentHidInfo == null)
            {
                e.Handled = false;
                return;
            }

            // Saves before redrawing, so the chart below reads the imported data.
            Save2Profile(currentHidInfo, destinationSmartFanMultiCurveConfigs);

            fanControlIndex = this.ucSmartFanProductViewAdvancedPanel.FanControlIndex;

            // This overload validates the key and looks up the current group before drawing the
            // selected fan.
            SetupLineChart(currentHidInfo, fanControlIndex);

            // Programs the hub from the file's list directly rather than re-reading the store,
            // with 100 ms between fans.
            SetupFanControl(destinationSmartFanMultiCurveConfigs);
        }

        /// <summary>
        /// Apply reads the panel's editing state. In Smart mode it turns the edited curve into a
        /// SmartFanControlConfig, programs the hub, and saves the profile only when the hardware
        /// write succeeded. In Fixed mode it reads the chosen speed and opens the adjacent-speed
        /// dialog, which takes over from there; nothing is saved by this handler. Any other mode
        /// does nothing.
        /// </summary>
        private void ucSmartFanProductViewAdvancedPanel_ApplyButtonClick(object sender, RoutedEventArgs e)
        {
            bool bSuccess = false;
            int fanControlIndex = 0;
            int temperatureInputIndex = 0;
            FanSettingModes settingMode = FanSettingModes.Smart;

            List<Point> newWorkloadTemperaturePairData = null;
            SmartFanControlConfig newSmartFanControlConfig = null;
            float fanSpeed = 0;
            double currentCaseSensorValue = 0;

            fanControlIndex = this.ucSmartFanProductViewAdvancedPanel.FanControlIndex;
            temperatureInputIndex = this.ucSmartFanProductViewAdvancedPanel.TemperatureInputIndex;
            settingMode = this.ucSmartFanProductViewAdvancedPanel.SettingMode;

            // The mode comes from the panel's SettingMode at the time of the click, not from the
            // stored profile.
            switch (settingMode)
            {
                //Intelligent Silent Q Mode.
                case FanSettingModes.Smart:
                    newWorkloadTemperaturePairData = new List<Point>();

                    // Returns the edited curve points and a case sensor value; both are needed to
                    // rebuild the config.
                    bSuccess = this.ucSmartFanProductViewAdvancedPanel.Read4SmartMode(ref newWorkloadTemperaturePairData, out currentCaseSensorValue);

                    if (bSuccess && newWorkloadTemperaturePairData.Count > 0)
                    {
                        newSmartFanControlConfig = new SmartFanControlConfig();

                        // The reverse of the conversion used when drawing the smart curve. The
                        // case sensor value is passed in along with the points.
                        WorkloadTemperaturePairConverter.To(newWorkloadTemperaturePairData, currentCaseSensorValue, ref newSmartFanControlConfig);

                        bSuccess = SetupFanControl(fanControlIndex, newSmartFanControlConfig, temperatureInputIndex);
                    }

                    // Runs whether or not reading or programming succeeded, so the panel's status
                    // is reset after every Smart apply.
                    this.ucSmartFanProductViewAdvancedPanel.ResetStatus();

                    if (!bSuccess)
                    {
                        break;
                    }

                    // Saving also forces the stored mode to SmartMode and records the current
                    // temperature input, so a fan that was Fixed becomes Smart in its profile
                    // after this apply.
                    bSuccess = SaveSmartMode2Profile(fanControlIndex, temperatureInputIndex, newSmartFanControlConfig);
                    break;


                //Fix PWM Mode.
                case FanSettingModes.Fixed:
                    //Get UI FAN Speed...

                    bSuccess = this.ucSmartFanProductViewAdvancedPanel.Read4FixedMode(out fanSpeed);

                    if (!bSuccess)
                    {
                        Console.WriteLine("Read fan speed is failed from Chart.");
                        break;
                    }

                    // The float speed read from the chart is passed to the dialog along with the
                    // device and fan it applies to.
                    ShowFanAdjacentSpeedDialog(this.DeviceSequenceID, fanControlIndex, fanSpeed);

                    break;

                default:
                    break;  
            }
        }

        private void ucSmartFanProductViewAdvancedPanel_CalibrateButtonClick(object sender, RoutedEventArgs e)
        {
            ShowFanCalibrateDialog();
        }

        /// <summary>
        /// Opens the calibration dialog for the bound hub and device. It returns without showing
        /// anything when the hosting window is not a MetroWindow. The dialog's OperationCompleted
        /// hides it, and its Unloaded handler refreshes the calibration table and fixed-mode view.
        /// </summary>
        private async void ShowFanCalibrateDialog()
        {
            MetroWindow parent = null;
            SmartFanConsole.MetroDialog.FanCalibrationDialog customDialog = null;

            // Window.GetWindow returns null when the control is not hosted in a window, and the
            // cast also yields null for a non-Metro window; both end the method.
            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            parent.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;

            customDialog = new SmartFanConsole.MetroDialog.FanCalibrationDialog(parent);

            customDialog.InitializeConfig(ProductDeviceTypes.FanHub, this.m_fanControlHubManager, this.DeviceSequenceID);
            customDialog.Unloaded += new RoutedEventHandler(FanCalibrateDialog_Unloaded);
            customDialog.OperationCompleted += new RoutedEventHandler(FanCalibrateDialog_OperationCompleted);

            // async void: exceptions thrown while showing the dialog are not returned to the click
            // handler that called this method.
            await parent.ShowMetroDialogAsync(customDialog);
        }

        /// <summary>
        /// Runs after the calibration dialog leaves the visual tree. It re-reads the selected fan's
        /// speed data, so the table and fixed-mode range reflect any new calibration.
        /// </summary>
        void FanCalibrateDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            DisplayCalibrationListView(this.ucSmartFanProductViewAdvancedPanel.FanControlIndex);
            SetupLineChart4FixedMode(this.ucSmartFanProductViewAdvancedPanel.FanControlIndex);
        }

        /// <summary>
        /// Hides the dialog that raised the event. The hide is started but not awaited, so this
        /// handler returns before the dialog is gone.
        /// </summary>
        void FanCalibrateDialog_OperationCompleted(object sender, RoutedEventArgs e)
        {
            SmartFanConsole.MetroDialog.FanCalibrationDialog newMetroDialog = null;
            MetroWindow parent = null;

            newMetroDialog = (sender as SmartFanConsole.MetroDialog.FanCalibrationDialog);

            if (newMetroDialog == null)
            {
                return;
            }

            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            // Only the dialog instance that raised the event is hidden; other open dialogs are not
            // affected.
            parent.HideMetroDialogAsync(newMetroDialog);
        }

        /// <summary>
        /// Opens the adjacent-speed dialog for one fan, seeded with the device ID, fan index and
        /// speed read from the fixed-mode chart. Like the other dialog helpers, it does nothing
        /// unless hosted in a MetroWindow.
        /// </summary>
        private async void ShowFanAdjacentSpeedDialog(uint deviceSequenceID, int fanControlIndex, float targetFanSpeed)
        {
            MetroWindow parent = null;
            SmartFanConsole.MetroDialog.FanAdjacentSpeedDialog customDialog = null;
            SmartFanConsole.MetroDialog.FanHub.FanHubAdjacentSpeed newAdjacentSpeed = null;

            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            parent.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;

            // This object carries the target device, fan and speed into the dialog's
            // InitializeConfig together with the bound hub.
            newAdjacentSpeed = new SmartFanConsole.MetroDialog.FanHub.FanHubAdjacentSpeed() { DeviceSequenceID = deviceSequenceID, FanControlIndex = fanControlIndex, FanSpeed = targetFanSpeed };

            customDialog = new SmartFanConsole.MetroDialog.FanAdjacentSpeedDialog(parent);

            customDialog.InitializeConfig(ProductDeviceTypes.FanHub, this.m_fanControlHubManager, newAdjacentSpeed);

            customDialog.Unloaded += new RoutedEventHandler(FanAdjacentSpeedDialog_Unloaded);
            customDialog.OperationCompleted += new RoutedEventHandler(FanAdjacentSpeedDialog_OperationCompleted);

            await parent.ShowMetroDialogAsync(customDialog);
        }

        /// <summary>
        /// The panel status is reset whenever the dialog unloads, whether it completed or was
        /// dismissed.
        /// </summary>
        void FanAdjacentSpeedDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ucSmartFanProductViewAdvancedPanel.ResetStatus();
        }

        /// <summary>
        /// Hides the adjacent-speed dialog when it reports completion. Unlike the fixed-PWM
        /// completion handler, it reads nothing back from the dialog.
        /// </summary>
        void FanAdjacentSpeedDialog_OperationCompleted(object sender, RoutedEventArgs e)
        {
            SmartFanConsole.MetroDialog.FanAdjacentSpeedDialog newMetroDialog = null;
            MetroWindow parent = null;

            newMetroDialog = (sender as SmartFanConsole.MetroDialog.FanAdjacentSpeedDialog);

            if (newMetroDialog == null)
            {
                return;
            }

            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            parent.HideMetroDialogAsync(newMetroDialog);
            
        }

        /// <summary>
        /// Opens the fixed-PWM dialog seeded from a calibration row. RightValue becomes FanSpeed
        /// and LeftValue becomes the PWM percentage.
        /// </summary>
        private async void ShowFanFixPwmDialog(uint deviceSequenceID, int fanControlIndex, TestDataPair newPwmDataSet)
        {
            MetroWindow parent = null;
            SmartFanConsole.MetroDialog.FanFixedPwmDialog customDialog = null;
            SmartFanConsole.MetroDialog.FanHub.FanHubFixedPwm newFixedPwm = null;

            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            parent.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;

            // The LeftValue here has already been checked to lie between 0 and 100 by the
            // double-click handler.
            newFixedPwm = new SmartFanConsole.MetroDialog.FanHub.FanHubFixedPwm() { 
                DeviceSequenceID = deviceSequenceID, 
                FanControlIndex = fanControlIndex, 
                FanSpeed = newPwmDataSet.RightValue, 
                FanPwmPercetage = newPwmDataSet.LeftValue
            };

            customDialog = new SmartFanConsole.MetroDialog.FanFixedPwmDialog(parent);

            customDialog.InitializeConfig(ProductDeviceTypes.FanHub, this.m_fanControlHubManager, newFixedPwm);

            customDialog.Unloaded += new RoutedEventHandler(FanFixedPwmDialog_Unloaded);
            customDialog.OperationCompleted += new RoutedEventHandler(FanFixedPwmDialog_OperationCompleted);

            await parent.ShowMetroDialogAsync(customDialog);
        }

        /// <summary>
        /// Resets the panel status when the fixed-PWM dialog unloads.
        /// </summary>
        void FanFixedPwmDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ucSmartFanProductViewAdvancedPanel.ResetStatus();
        }

        /// <summary>
        /// On completion it hides the dialog, reads back the parameter object it holds, and writes
        /// that object's fan speed into the fixed-mode chart.
        /// </summary>
        void FanFixedPwmDialog_OperationCompleted(object sender, RoutedEventArgs e)
        {
            SmartFanConsole.MetroDialog.FanFixedPwmDialog newMetroDialog = null;
            MetroWindow parent = null;
            SmartFanConsole.MetroDialog.FanHub.FanHubFixedPwm newFixedPwm = null;

            newMetroDialog = (sender as SmartFanConsole.MetroDialog.FanFixedPwmDialog);

            if (newMetroDialog == null)
            {
                return;
            }

            parent = Window.GetWindow(this) as MetroWindow;

            if (parent == null)
            {
                return;
            }

            parent.HideMetroDialogAsync(newMetroDialog);

            // The parameter is read after the hide is started, from the same dialog instance that
            // raised the event.
            newMetroDialog.GetParameter(out newFixedPwm);

            // If FanSpeed is fractional, Convert.ToInt32 rounds to the nearest integer with ties
            // to even. For example, 1234.5 becomes 1234 and 1235.5 becomes 1236.
            this.ucSmartFanProductViewAdvancedPanel.Write4FixedMode(Convert.ToInt32(newFixedPwm.FanSpeed));
        }
        #endregion User Control Events

        #region Private Methods - HIDDevice
        /// <summary>
        /// 從相關聯的硬體擷取風扇與溫度銘稱資訊。
        /// </summary>
        /// <param name="pCurrentFanDatas"></param>
        /// <param name="pCurrentTemperatureInputDatas"></param>
        private void RetrieveTitleFromRelatedDevices(ref List<UserControlData> pCurrentFanDatas, ref List<UserControlData> pCurrentTemperatureInputDatas)
        {
            // Collects the names offered to the user: fan names from the hub's sensors, and
            // temperature-input names from three sources in a fixed order. The output lists are
            // filled in place.
            List<HIDHardwareMonitorData> newHardwareMonitorDatas = null;
            List<UserControlData> tmpHwmDatas = null;

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            newHardwareMonitorDatas = new List<HIDHardwareMonitorData>();

            this.m_fanControlHubManager.GetHardwareMonitor(ref newHardwareMonitorDatas);

            // When the hub returns no sensor data, both output lists stay as the caller passed
            // them. Initialize passes empty lists, so it then fails its title check.
            if (newHardwareMonitorDatas.Count == 0)
            {
                return;
            }

            // Keeps only the hub sensors of type Fan for the fan list.
            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Fan, ref pCurrentFanDatas);

            #region Handle For Temperature
            tmpHwmDatas = new List<UserControlData>();

            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Temperature, ref tmpHwmDatas);

            // This call clears the output list first, so it must run before the hub and graphics
            // entries are appended. The final order is motherboard, hub, then graphics card. Each
            // entry's Index is the TemperatureInputSelection value stored in profiles.
            RetrieveTemperatureInputTitle4Motherboard(ref pCurrentTemperatureInputDatas);

            foreach (UserControlData tmpHwmData in tmpHwmDatas)
            {
                pCurrentTemperatureInputDatas.Add((UserControlData)tmpHwmData.Clone());
            }


            // The graphics-card call clears tmpHwmDatas before filling it. The hub entries were
            // already copied out, so none of them is appended twice.
            RetrieveTemperatureInputTitle4GraphicsCard(ref tmpHwmDatas);

            foreach (UserControlData tmpHwmData in tmpHwmDatas)
            {
                pCurrentTemperatureInputDatas.Add((UserControlData)tmpHwmData.Clone());
            }
            #endregion Handle For Temperature
        }

        /// <summary>
        /// Fetches the hub's current fan and temperature readings for the polling timer. Unlike the
        /// title method, temperatures here come only from the hub; motherboard and graphics-card
        /// values reach the panel through the mediator events.
        /// </summary>
        private void RetrieveHardwareMonitorDataFromFanHub(ref List<UserControlData> pCurrentFanDatas, ref List<UserControlData> pCurrentTemperatureInputDatas)
        {
            List<HIDHardwareMonitorData> newHardwareMonitorDatas = null;

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            newHardwareMonitorDatas = new List<HIDHardwareMonitorData>();

            this.m_fanControlHubManager.GetHardwareMonitor(ref newHardwareMonitorDatas);

            if (newHardwareMonitorDatas.Count == 0)
            {
                return;
            }

            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Fan, ref pCurrentFanDatas);
            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Temperature, ref pCurrentTemperatureInputDatas);
        }

        /// <summary>
        /// Programs fans 0 to bestCount minus 1 from the list, using each entry's mode to pick
        /// FixedModeConfig or SmartModeConfig. A failed fan does not stop the loop; the result is
        /// true only if every write succeeded. An empty list returns false at once.
        /// </summary>
        private bool SetupFanControl(List<SmartFanMultiCurveConfig> sourceSmartFanMultiCurveConfigs)
        {
            bool bSuccess = false;
            bool bAnyFailure = false;
            int bestCount = 0;

            if (sourceSmartFanMultiCurveConfigs.Count == 0)
            {
                return bSuccess;
            }

            // bestCount is the smaller of the list length and the hub's fan count. For example, 4
            // configs on a 3-fan hub gives 3, and 2 configs on a 3-fan hub gives 2.
            bestCount = sourceSmartFanMultiCurveConfigs.Count <= this.m_fanControlHubManager.FanControlCount ? sourceSmartFanMultiCurveConfigs.Count : this.m_fanControlHubManager.FanControlCount;

            for (int index = 0; index < bestCount; index++)
            {
                switch (sourceSmartFanMultiCurveConfigs[index].Mode)
                {
                    case FanConfigMode.FixedMode:
                        bSuccess = SetupFanControl(
                            index,
                            sourceSmartFanMultiCurveConfigs[index].FixedModeConfig,
                            sourceSmartFanMultiCurveConfigs[index].TemperatureInputSelection);
                        break;
                    case FanConfigMode.Disable:
                    case FanConfigMode.SmartMode:
                    default:
                        bSuccess = SetupFanControl(
                            index,
                            sourceSmartFanMultiCurveConfigs[index].SmartModeConfig,
                            sourceSmartFanMultiCurveConfigs[index].TemperatureInputSelection);
                        break;
                }

                if (!bSuccess)
                {
                    bAnyFailure = true;
                }

                // Sleeps 100 ms after every fan, including the last, on the calling thread.
                // Programming 3 fans therefore blocks for at least 300 ms; the callers here run on
                // the UI thread.
                Thread.Sleep(100);
            }

            // The result is false if any single fan write failed, even when later fans succeeded.
            bSuccess = !bAnyFailure;

            return bSuccess;
        }

        /// <summary>
        /// Converts one fan's curve config plus its temperature-input selection into a
        /// FanControlConfig and sends it to the hub. The hub is written only when the conversion
        /// succeeds. It returns false when no hub is bound or the hub has no fan controls;
        /// exceptions are logged and returned as false.
        /// </summary>
        private bool SetupFanControl(
                                int fanControlIndex,
                                SmartFanControlConfig sourceSmartFanControlConfig,
                                int sourceTemperatureInputSelection)
        {
            bool bSuccess = false;
            FanControlConfig newFanControlConfig = null;

            if (this.m_fanControlHubManager == null)
            {
                return bSuccess;
            }

            if (this.m_fanControlHubManager.FanControlCount == 0)
            {
                return bSuccess;
            }

            if (fanControlIndex > this.m_fanControlHubManager.FanControlCount)
            {
                return bSuccess;
            }

            try
            {
                newFanControlConfig = new FanControlConfig();

                // The temperature-input selection is combined into the hardware config here, so
                // the selected input reaches the hub together with the curve.
                if (HIDDataConverter.To(
                            sourceSmartFanControlConfig,
                            sourceTemperatureInputSelection,
                            ref newFanControlConfig))
                {
                    bSuccess = this.m_fanControlHubManager.Set(fanControlIndex, newFanControlConfig);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }

            return bSuccess;
        }

        #region FanHub's ProfileGroup
        /// <summary>
        /// 擷取FanHub Device之目前的Profile Group，設定於CurrentFanHubProfileGroupInfos
        /// </summary>
        /// <param name="pCurrentFanHubProfileGroupInfos"></param>
        private void RetrieveUserControlData4FanHubProfileGroup(ref List<UserControlData> pCurrentFanHubProfileGroupInfos)
        {
            // Fills the caller's list with the stored profile groups, marking the stored current
            // group. The list is cleared first, so every failure path leaves it empty, and
            // Initialize treats an empty list as an error.
            FanHubDeviceInfo currentHidInfo = null;
            List<FanHubProfileGroup> newFanHubProfileGroups = null;
            uint currentGroupSelection = 0;

            if (pCurrentFanHubProfileGroupInfos == null)
            {
                return;
            }

            // Clearing up front means leftover entries from an earlier call never survive a failed
            // read.
            if (pCurrentFanHubProfileGroupInfos.Count > 0)
            {
                pCurrentFanHubProfileGroupInfos.Clear();
            }

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            FanHubDeviceInfoConverter.To(
                this.DeviceSequenceID,
                this.m_fanControlHubManager.Vendor,
                this.m_fanControlHubManager.ProductID,
                (uint)this.m_fanControlHubManager.FanControlCount,
                (uint)this.m_fanControlHubManager.TemperatureInCount,
                ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return;
            }

            newFanHubProfileGroups = new List<FanHubProfileGroup>();

            if (!RetrieveProfileGroupInfos(currentHidInfo, out currentGroupSelection, ref newFanHubProfileGroups))
            {
                return;
            }

            // Converts the stored groups into panel items, using the current selection to decide
            // which item is marked.
            HIDDataConverter.To(newFanHubProfileGroups, currentGroupSelection, ref pCurrentFanHubProfileGroupInfos);
        }

        /// <summary>
        /// 擷取FanHub Device之目前的Profile Group，作為輸出格式。
        /// </summary>
        /// <param name="sourceFanHubDeviceInfo"></param>
        /// <param name="pCurrentGroupSelection"></param>
        /// <param name="pCurrentFanHubProfileGroups"></param>
        /// <returns></returns>
        private bool RetrieveProfileGroupInfos(
            FanHubDeviceInfo sourceFanHubDeviceInfo,
            out uint pCurrentGroupSelection,
            ref List<FanHubProfileGroup> pCurrentFanHubProfileGroups)
        {
            // Reads the stored group map and then the current-group selection. It fails when the
            // key is invalid, the map cannot be read, or the map is empty. pCurrentGroupSelection
            // stays 0 on every failure before the selection read.
            bool bSuccess = false;
            pCurrentGroupSelection = 0;

            if (pCurrentFanHubProfileGroups == null)
            {
                return bSuccess;
            }

            if (pCurrentFanHubProfileGroups.Count > 0)
            {
                pCurrentFanHubProfileGroups.Clear();
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            // The map store is built from product name, device name and the device key, the same
            // inputs the other stores use.
            bSuccess = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo)
                    .Read(ref pCurrentFanHubProfileGroups);

            if (!bSuccess)
            {
                return bSuccess;
            }

            // An empty map counts as failure, so the selection is read only when at least one
            // group exists.
            bSuccess = pCurrentFanHubProfileGroups.Count > 0;

            if (!bSuccess)
            {
                return bSuccess;
            }

            // The selection store is disposed right after the read. The method's result is the
            // result of that read.
            FanHubProfileGroupSelectionRegister newProfileGroupSelector = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);

            bSuccess = newProfileGroupSelector.Read(ref pCurrentGroupSelection);

            if (newProfileGroupSelector != null)
            {
                newProfileGroupSelector.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// Reads the stored current-group index for the device. bSuccess starts as true, so a key
        /// with a zero field returns true with group 0 instead of failing. Callers that validate
        /// the key first never reach that branch.
        /// </summary>
        private bool RetrieveGroupSelection(FanHubDeviceInfo sourceFanHubDeviceInfo, out uint pCurrentGroupIndex)
        {
            // For example, a key whose FanControlCount is 0 yields true and group 0 here, while
            // the other stored-profile methods return false for the same key.
            bool bSuccess = true;
            pCurrentGroupIndex = 0;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            FanHubProfileGroupSelectionRegister newProfileGroupSelector = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);

            bSuccess = newProfileGroupSelector.Read(ref pCurrentGroupIndex);

            if (newProfileGroupSelector != null)
            {
                newProfileGroupSelector.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// Stores newGroupIndex as the device's current group. The key is rebuilt from the bound
        /// hub. Because bSuccess starts as true, a null key returns true without writing.
        /// </summary>
        private bool ChangeGroupSelection(uint newGroupIndex)
        {
            // The returned value is the store's Write result whenever a key could be built.
            bool bSuccess = true;
            FanHubDeviceInfo currentHidInfo = null;

            FanHubDeviceInfoConverter.To(
                this.DeviceSequenceID,
                this.m_fanControlHubManager.Vendor,
                this.m_fanControlHubManager.ProductID,
                (uint)this.m_fanControlHubManager.FanControlCount,
                (uint)this.m_fanControlHubManager.TemperatureInCount,
                ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return bSuccess;
            }

            FanHubProfileGroupSelectionRegister newProfileGroupSelector = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, currentHidInfo);

            // After this write, every method that reads the stored selection works on
            // newGroupIndex.
            bSuccess = newProfileGroupSelector.Write(newGroupIndex);

            if (newProfileGroupSelector != null)
            {
                newProfileGroupSelector.Dispose();
            }

            return bSuccess;
        }

        /// <summary>
        /// 加入FanHub Device之目前的所擁有的Profile Index
        /// </summary>
        /// <param name="sourceFanHubDeviceInfo"></param>
        /// <param name="sourceData"></param>
        /// <returns></returns>
        private bool AddFanHubProfileGroup(FanHubDeviceInfo sourceFanHubDeviceInfo, UserControlData sourceData)
        {
            // Adds a group to the stored map only when the map could be read and does not already
            // contain the item's Index. For example, with groups 0 and 1 stored, adding Index 1
            // writes nothing and adding Index 2 saves a new entry. The returned value reflects the
            // map read only.
            bool bSuccess = false;
            uint currentGroupSelection = 0;
            List<FanHubProfileGroup> currentFanHubProfileGroups = null;
            FanHubProfileGroup userFanHubProfileGroup = null;
            uint newPhysicalIndex = 0;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            currentFanHubProfileGroups = new List<FanHubProfileGroup>();

            bSuccess = RetrieveProfileGroupInfos(sourceFanHubDeviceInfo, out currentGroupSelection, ref currentFanHubProfileGroups);

            // IndexOf returns -1 when no stored group has this index; that is the only case that
            // writes.
            if (bSuccess && FanHubProfileGroupConverter.IndexOf(currentFanHubProfileGroups, (uint)sourceData.Index) == -1)
            {
                userFanHubProfileGroup = new FanHubProfileGroup() { Index = (uint)sourceData.Index, Description = sourceData.Title };

                // The store assigns the physical index it returns here. The new entry's
                // Description is what is written, and the returned index is not used by this
                // method.
                SaveFanHubProfileGroup(sourceFanHubDeviceInfo, userFanHubProfileGroup, out newPhysicalIndex);
            }

            return bSuccess;
        }

        /// <summary>
        /// Removes one group's entry from the stored map, keyed by the panel item's Index. Once the
        /// key passes the four-field check it returns true; the delete's own outcome is not
        /// checked.
        /// </summary>
        private bool RemoveFanHubProfileGroup(FanHubDeviceInfo sourceFanHubDeviceInfo, UserControlData sourceData)
        {
            bool bSuccess = false;
            uint dataGroupIndex = 0;
            FanHubProfileGroupMapRegister mapRegister = null;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            dataGroupIndex = (uint)sourceData.Index;

            mapRegister = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo);

            // Only the map entry is removed here. The group's profiles are removed separately by
            // DeleteProfile, which the delete handler calls first.
            mapRegister.Delete(dataGroupIndex);

            bSuccess = true;

            return bSuccess;
        }

        /// <summary>
        /// Writes one group description into the stored map. destinationPhysicalIndex receives the
        /// index the store assigns, and stays 0 when the key is invalid.
        /// </summary>
        private bool SaveFanHubProfileGroup(FanHubDeviceInfo sourceFanHubDeviceInfo, FanHubProfileGroup sourceFanHubProfileGroup, out uint destinationPhysicalIndex)
        {
            bool bSuccess = false;
            destinationPhysicalIndex = 0;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            // Only the Description is passed to the store; the group's Index field is not part of
            // the write.
            bSuccess = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo)
                    .Write(sourceFanHubProfileGroup.Description, ref destinationPhysicalIndex);

            return bSuccess;
        }

        /// <summary>
        /// 儲存SmartMode參數至FanHub Device之目前的Fan Control與溫度輸入的Profile
        /// </summary>
        /// <param name="fanControlIndex"></param>
        /// <param name="temperatureInIndex"></param>
        /// <param name="newSmartFanControlConfig"></param>
        /// <returns></returns>
        private bool SaveSmartMode2Profile(int fanControlIndex, int temperatureInIndex, SmartFanControlConfig newSmartFanControlConfig)
        {
            // Updates one fan's profile in the current group after a smart-curve apply. It reads
            // the existing profile first so the fixed-mode settings are kept, then sets mode,
            // temperature input and a clone of the new smart config, and writes it back. A failed
            // read writes nothing.
            bool bSuccess = false;
            FanHubProfileRegisterCurrent currentFanHubProfileRegister = null;
            FanHubDeviceInfo currentHidInfo = null;
            uint currentGroupIndex = 0;
            SmartFanMultiCurveConfig oldSmartFanMultiCurveConfig = null;

            FanHubDeviceInfoConverter.To(
                this.DeviceSequenceID,
                this.m_fanControlHubManager.Vendor,
                this.m_fanControlHubManager.ProductID,
                (uint)this.m_fanControlHubManager.FanControlCount,
                (uint)this.m_fanControlHubManager.TemperatureInCount,
                ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return bSuccess;
            }

            bSuccess = RetrieveGroupSelection(currentHidInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            try
            {
                oldSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                currentFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, currentHidInfo, currentGroupIndex, false);

                // This read-modify-write keeps FixedModeConfig and any other stored fields
                // unchanged; only the three assignments below change.
                bSuccess = currentFanHubProfileRegister.Read(fanControlIndex, ref oldSmartFanMultiCurveConfig);

                if (!bSuccess)
                {
                    return bSuccess;
                }

                // Forcing SmartMode means that after applying a curve the stored mode matches the
                // curve that was sent to the hub.
                oldSmartFanMultiCurveConfig.Mode = FanConfigMode.SmartMode;
                oldSmartFanMultiCurveConfig.TemperatureInputSelection = temperatureInIndex;
                oldSmartFanMultiCurveConfig.SmartModeConfig = (SmartFanControlConfig)newSmartFanControlConfig.Clone();

                bSuccess = currentFanHubProfileRegister.Write(fanControlIndex, oldSmartFanMultiCurveConfig);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (currentFanHubProfileRegister != null)
                {
                    currentFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Writes one fan's complete config into the given group through the current-profile store,
        /// and disposes the store on every path. Exceptions are logged and returned as false.
        /// </summary>
        private bool Save2Profile(int fanControlIndex, FanHubDeviceInfo deviceInfo, uint profileGroupIndex, SmartFanMultiCurveConfig newSmartFanMultiCurveConfig)
        {
            bool bSuccess = false;
            FanHubProfileRegisterCurrent tmpFanHubProfileRegister = null;

            try
            {
                tmpFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, deviceInfo, profileGroupIndex, false);

                bSuccess = tmpFanHubProfileRegister.Write(fanControlIndex, newSmartFanMultiCurveConfig);

                if (!bSuccess)
                {
                    return bSuccess;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (tmpFanHubProfileRegister != null)
                {
                    tmpFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// 儲存參數至FanHub Device之目前的使用中的Profile。
        /// </summary>
        /// <param name="sourceFanHubDeviceInfo"></param>
        /// <param name="newSmartFanMultiCurveConfigs"></param>
        /// <returns></returns>
        private bool Save2Profile(FanHubDeviceInfo sourceFanHubDeviceInfo, List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs)
        {
            // Saves a list into the stored current group, giving each entry the fan index equal to
            // its list position. Every entry is written even after a failure, and the result is
            // false if any write failed. An empty list or an invalid key returns false before
            // anything is written.
            bool bSuccess = false;
            bool bAnyFailure = false;
            uint currentProfileGroupIndex = 0;

            if (newSmartFanMultiCurveConfigs.Count == 0)
            {
                return bSuccess;
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            bSuccess = RetrieveGroupSelection(sourceFanHubDeviceInfo, out currentProfileGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            // For example, a list of 4 on a 3-fan hub writes fan indices 0 through 3; the length
            // is not capped by the fan count here.
            for (int index = 0; index < newSmartFanMultiCurveConfigs.Count; index++)
            {
                bSuccess = Save2Profile(index, sourceFanHubDeviceInfo, currentProfileGroupIndex, newSmartFanMultiCurveConfigs[index]);

                if (!bSuccess)
                {
                    bAnyFailure = true;
                }
            }

            bSuccess = !bAnyFailure;
            return bSuccess;
        }

        /// <summary>
        /// 儲存參數至FanHub Device指定的Profile
        /// </summary>
        /// <param name="sourceFanHubDeviceInfo"></param>
        /// <param name="sourceProfileGroupIndex"></param>
        /// <param name="newSmartFanMultiCurveConfigs"></param>
        /// <returns></returns>
        private bool Save2ProfileNotCurrent(FanHubDeviceInfo sourceFanHubDeviceInfo, uint sourceProfileGroupIndex, List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs)
        {
            // Writes a config list into a group given by index through FanHubProfileRegister, not
            // the current-profile store. CloneProfile uses it to fill a new group. Each fan index
            // is written even after a failure, and the result is false if any write failed.
            bool bSuccess = false;
            bool bAnyFailure = false;
            FanHubProfileRegister currentFanHubProfileRegister = null;
            int bestCount = 0;

            if (newSmartFanMultiCurveConfigs.Count == 0)
            {
                return bSuccess;
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            // The loop runs FanControlCount times and indexes the list by fan index, so the list
            // must hold at least that many entries. CloneProfile's source list, built by the
            // three-argument RetrieveSmartFanProfile, has exactly one entry per fan.
            bestCount = (int)sourceFanHubDeviceInfo.FanControlCount;

            currentFanHubProfileRegister = new FanHubProfileRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, sourceProfileGroupIndex);

            for (int index = 0; index < bestCount; index++)
            {
                // Entry i is written as fan i's profile in the target group.
                bSuccess = currentFanHubProfileRegister.Write(index, newSmartFanMultiCurveConfigs[index]);

                if (!bSuccess)
                {
                    bAnyFailure = true;
                }
            }

            bSuccess = !bAnyFailure;

            return bSuccess;
        }

        /// <summary>
        /// Fills pNewSmartFanMultiCurveConfig with the fan's stored profile, then stores it with
        /// the new mode. On success the ref config carries the new mode together with the stored
        /// sub-configs and temperature input, which the caller sends to the hub.
        /// </summary>
        private bool ChangeMode2Profile(
                                    int fanControlIndex,
                                    FanHubDeviceInfo deviceInfo,
                                    uint profileGroupIndex,
                                    FanSettingModes newFanSettingMode,
                                    ref SmartFanMultiCurveConfig pNewSmartFanMultiCurveConfig)
        {
            bool bSuccess = false;

            FanHubProfileRegisterCurrent tmpFanHubProfileRegister = null;
            bool bOldIsProfileGroupIndexChanged = false;


            // The read uses profileGroupIndex as given. The group-changed flag it reports is not
            // used by this method.
            bSuccess = RetrieveSmartFanProfile(fanControlIndex, profileGroupIndex, ref pNewSmartFanMultiCurveConfig, out bOldIsProfileGroupIndexChanged);

            if (!bSuccess)
            {
                return bSuccess;
            }

            // FanConfigMode and FanSettingModes are compared as integers. This relies on the two
            // enums sharing numeric values for Fixed/FixedMode and Smart/SmartMode. An unchanged
            // mode returns false, so the caller skips the hardware write.
            if ((int)pNewSmartFanMultiCurveConfig.Mode == (int)newFanSettingMode)
            {
                bSuccess = false;
                return bSuccess;
            }

            try
            {
                pNewSmartFanMultiCurveConfig.Mode = (FanConfigMode)newFanSettingMode;

                tmpFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, deviceInfo, profileGroupIndex, false);

                bSuccess = tmpFanHubProfileRegister.Write(fanControlIndex, pNewSmartFanMultiCurveConfig);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (tmpFanHubProfileRegister != null)
                {
                    tmpFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// 擷取FanHub Device之目前的使用中的Profile。
        /// </summary>
        /// <param name="sourceFanHubDeviceInfo"></param>
        /// <param name="pCurrentSmartFanMultiCurveConfigs"></param>
        /// <returns></returns>
        private bool RetrieveSmartFanProfile(
                                FanHubDeviceInfo sourceFanHubDeviceInfo,
                                ref List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs)
        {
            // Reads every fan's profile from the stored current group into the list. The loop
            // count comes from the bound hub's FanControlCount rather than from the key. The list
            // is cleared first, and the result is all-or-nothing: true only when every fan's read
            // succeeded.
            bool bSuccess = false;
            FanHubProfileRegisterCurrent currentFanHubProfileRegister = null;
            uint currentGroupIndex = 0;
            int fanControlCount = 0;

            if (pCurrentSmartFanMultiCurveConfigs == null)
            {
                return bSuccess;
            }

            if (pCurrentSmartFanMultiCurveConfigs.Count > 0)
            {
                pCurrentSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            // The fan count is taken from the live hub, not from the device info argument.
            fanControlCount = this.m_fanControlHubManager.FanControlCount;

            bSuccess = RetrieveGroupSelection(sourceFanHubDeviceInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            try
            {
                currentFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, currentGroupIndex, false);

                for (int index = 0; index < fanControlCount; index++)
                {
                    SmartFanMultiCurveConfig tmpSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                    bSuccess = currentFanHubProfileRegister.Read(index, ref tmpSmartFanMultiCurveConfig);

                    // For example, with 3 fans and a failed read of fan 1, the list is cleared and
                    // the method returns false with no entries.
                    if (!bSuccess)
                    {
                        pCurrentSmartFanMultiCurveConfigs.Clear();
                        break;
                    }

                    pCurrentSmartFanMultiCurveConfigs.Add(tmpSmartFanMultiCurveConfig);
                }

                bSuccess = pCurrentSmartFanMultiCurveConfigs.Count > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (currentFanHubProfileRegister != null)
                {
                    currentFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// 擷取FanHub Device之目前的使用中的Profile。
        /// </summary>
        /// <param name="fanControlIndex"></param>
        /// <param name="profileGroupIndex"></param>
        /// <param name="pCurrentSmartFanMultiCurveConfig"></param>
        /// <param name="pbProfileGroupIndexDifferent"></param>
        /// <returns></returns>
        private bool RetrieveSmartFanProfile(
                                        int fanControlIndex,
                                        uint profileGroupIndex,
                                        ref SmartFanMultiCurveConfig pCurrentSmartFanMultiCurveConfig,
                                        out bool pbProfileGroupIndexDifferent)
        {
            // Reads one fan's profile from the given group and reports whether that group differs
            // from the stored current group. For example, with stored group 1 and requested group
            // 1 the flag is false; with requested group 2 it is true. The flag is set before the
            // read, so it holds even when the read fails.
            bool bSuccess = false;
            FanHubProfileRegisterCurrent currentFanHubProfileRegister = null;
            FanHubDeviceInfo currentHidInfo = null;
            uint currentGroupIndex = 0;
            pbProfileGroupIndexDifferent = false;

            if (pCurrentSmartFanMultiCurveConfig == null)
            {
                return bSuccess;
            }

            if (this.m_fanControlHubManager == null)
            {
                return bSuccess;
            }

            FanHubDeviceInfoConverter.To(
                this.DeviceSequenceID,
                this.m_fanControlHubManager.Vendor,
                this.m_fanControlHubManager.ProductID,
                (uint)this.m_fanControlHubManager.FanControlCount,
                (uint)this.m_fanControlHubManager.TemperatureInCount,
                ref currentHidInfo);

            if (currentHidInfo == null)
            {
                return bSuccess;
            }

            bSuccess = RetrieveGroupSelection(currentHidInfo, out currentGroupIndex);

            if (!bSuccess)
            {
                return bSuccess;
            }

            // Callers use this flag to decide whether to store the requested group as current, as
            // SetupLineChart does.
            pbProfileGroupIndexDifferent = currentGroupIndex != profileGroupIndex;

            try
            {
                // The read targets profileGroupIndex, not the stored current group, so any group
                // can be previewed without changing the selection first.
                currentFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, currentHidInfo, profileGroupIndex, false);

                bSuccess = currentFanHubProfileRegister.Read(fanControlIndex, ref pCurrentSmartFanMultiCurveConfig);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (currentFanHubProfileRegister != null)
                {
                    currentFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Reads one config per fan from a group given by index. The list is cleared first and ends
        /// up with exactly FanControlCount entries from the key.
        /// </summary>
        private bool RetrieveSmartFanProfile(
                            FanHubDeviceInfo sourceFanHubDeviceInfo,
                            uint sourceProfileGroupIndex,
                            ref List<SmartFanMultiCurveConfig> pCurrentSmartFanMultiCurveConfigs)
        {
            bool bSuccess = false;
            FanHubProfileRegisterCurrent currentFanHubProfileRegister = null;
            int fanControlCount = 0;

            if (pCurrentSmartFanMultiCurveConfigs == null)
            {
                return bSuccess;
            }

            if (pCurrentSmartFanMultiCurveConfigs.Count > 0)
            {
                pCurrentSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            try
            {
                currentFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, sourceProfileGroupIndex, false);

                fanControlCount = (int)sourceFanHubDeviceInfo.FanControlCount;

                for (int index = 0; index < fanControlCount; index++)
                {
                    SmartFanMultiCurveConfig tmpSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                    // Each fan's entry is added whatever this read returns, so the list length
                    // always equals the key's fan count.
                    bSuccess = currentFanHubProfileRegister.Read(index, ref tmpSmartFanMultiCurveConfig);

                    pCurrentSmartFanMultiCurveConfigs.Add(tmpSmartFanMultiCurveConfig);
                }

                // Because each fan adds an entry, this is true whenever the key's fan count is
                // above zero, for example 4 entries and true for a 4-fan hub.
                bSuccess = pCurrentSmartFanMultiCurveConfigs.Count > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (currentFanHubProfileRegister != null)
                {
                    currentFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Copies every fan's profile from one group index to another. Equal indices return false,
        /// so a group is never copied onto itself. The copy reads through the current-profile store
        /// and writes through the group store.
        /// </summary>
        private bool CloneProfile(FanHubDeviceInfo sourceFanHubDeviceInfo, uint sourceProfileGroupIndex, uint destinationProfileGroupIndex)
        {
            bool bSuccess = false;
            List<SmartFanMultiCurveConfig> currentList = null;


            // For example, source 2 and destination 2 return false at once and write nothing.
            if (sourceProfileGroupIndex == destinationProfileGroupIndex)
            {
                return bSuccess;
            }

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            currentList = new List<SmartFanMultiCurveConfig>();

            // Provides one entry per fan from the source group; Save2ProfileNotCurrent depends on
            // that count.
            bSuccess = RetrieveSmartFanProfile(sourceFanHubDeviceInfo, sourceProfileGroupIndex, ref currentList);

            if (!bSuccess)
            {
                return bSuccess;
            }

            if (currentList.Count == 0)
            {
                bSuccess = false;
                return bSuccess;
            }

            // The result is true only if every fan's write into the destination group succeeded.
            bSuccess = Save2ProfileNotCurrent(sourceFanHubDeviceInfo, destinationProfileGroupIndex, currentList);

            return bSuccess;
        }

        /// <summary>
        /// Removes the stored profiles of one group. The group is read first as a check; a failed
        /// or empty read returns false and deletes nothing. After the check, the group's data and
        /// its subkey are deleted and true is returned.
        /// </summary>
        private bool DeleteProfile(FanHubDeviceInfo sourceFanHubDeviceInfo, uint sourceProfileGroupIndex)
        {
            bool bSuccess = false;
            List<SmartFanMultiCurveConfig> currentList = null;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }

            currentList = new List<SmartFanMultiCurveConfig>();

            // This read only confirms that the group can be read; the configs themselves are not
            // used.
            bSuccess = RetrieveSmartFanProfile(sourceFanHubDeviceInfo, sourceProfileGroupIndex, ref currentList);

            if (!bSuccess)
            {
                return bSuccess;
            }

            if (currentList.Count == 0)
            {
                bSuccess = false;
                return bSuccess;
            }

            FanHubProfileRegister newFanHubProfileRegister = new FanHubProfileRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, sourceProfileGroupIndex);

            // Delete runs before DeleteSubkey. Neither call's outcome affects the return value.
            newFanHubProfileRegister.Delete();

            newFanHubProfileRegister.DeleteSubkey();

            bSuccess = true;

            return bSuccess;
        }

        /// <summary>
        /// Asks the current-profile store, opened for the given group index, to run
        /// CopyFromGroupIndex. The profile-group selection handler calls this before redrawing and
        /// reprogramming. Exceptions are logged and returned as false.
        /// </summary>
        private bool SyncProfileWithCurrent(FanHubDeviceInfo sourceFanHubDeviceInfo, uint sourceProfileGroupIndex)
        {
            bool bSuccess = false;
            FanHubProfileRegisterCurrent currentFanHubProfileRegister = null;

            if (sourceFanHubDeviceInfo.VendorID == 0 ||
                sourceFanHubDeviceInfo.ProductID == 0 ||
                sourceFanHubDeviceInfo.FanControlCount == 0 ||
                sourceFanHubDeviceInfo.TemperatureInCount == 0)
            {
                return bSuccess;
            }


            try
            {
                currentFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceFanHubDeviceInfo, sourceProfileGroupIndex, false);

                // The result is the store's CopyFromGroupIndex outcome; the store is disposed in
                // finally on every path.
                bSuccess = currentFanHubProfileRegister.CopyFromGroupIndex();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bSuccess = false;
            }
            finally
            {
                if (currentFanHubProfileRegister != null)
                {
                    currentFanHubProfileRegister.Dispose();
                }
            }

            return bSuccess;
        }
        #endregion FanHub's ProfileGroup
        #endregion Private Methods - HIDDevice

        #region Private Methods - Motherboard Monitor
        /// <summary>
        /// Fills the list with motherboard temperature names from the mediator's current readings.
        /// The list is cleared first, so a missing mediator or an empty reading leaves it empty.
        /// That is why RetrieveTitleFromRelatedDevices must call this before appending other
        /// entries.
        /// </summary>
        private void RetrieveTemperatureInputTitle4Motherboard(ref List<UserControlData> pCurrentTemperatureInputDatas)
        {
            List<HardwareMonitoredData> newHardwareMonitorDatas = null;

            if (pCurrentTemperatureInputDatas == null)
            {
                return;
            }

            // Clearing here puts motherboard entries first in the combined temperature list.
            if (pCurrentTemperatureInputDatas.Count > 0)
            {
                pCurrentTemperatureInputDatas.Clear();
            }

            if (m_motherboardHardwareMonitorMediator == null)
            {
                return;
            }

            newHardwareMonitorDatas = new List<HardwareMonitoredData>();

            m_motherboardHardwareMonitorMediator.Read(ref newHardwareMonitorDatas);

            if (newHardwareMonitorDatas.Count == 0)
            {
                return;
            }

            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Temperature, ref pCurrentTemperatureInputDatas);
        }

        /// <summary>
        /// Initialize HwMediator for Motherboard.
        /// </summary>
        /// <returns>bool</returns>
        private bool InitMotherboardMediator()
        {
            // Creates the motherboard mediator once and subscribes to DataAvailable. A second call
            // returns true without subscribing again, so the handler never runs twice per update.
            if (m_motherboardHardwareMonitorMediator != null)
            {
                return true;
            }

            // The graphics-card mediator is constructed with the same name string.
            m_motherboardHardwareMonitorMediator = new RegMotherboardMediator("SmartFanSensord");
            m_motherboardHardwareMonitorMediator.DataAvailable += new EventHandler<HardwareMonitoredDataAvailableEventArgs>(RegMotherboardMediator_DataAvailable);

            return true;
        }

        /// <summary>
        /// Change use flag for using Motherboard mediator.
        /// </summary>
        /// <param name="newFlag"></param>
        /// <returns>bool</returns>
        private bool ChangeUseFlag4MotherboardMediator(HardwareMonitorUseFlags newFlag)
        {
            // Asks the motherboard mediator to change its use flag. HardwareMonitorUseFlagRule
            // combines the requested flag with the current one. The write happens only when that
            // result differs from the current flag, and an unchanged flag counts as success.
            // Without a mediator it returns false.
            bool bSuccess = false;
            HardwareMonitorUseFlags currentFlag = HardwareMonitorUseFlags.None;
            HardwareMonitorUseFlags destinationFlag = HardwareMonitorUseFlags.None;

            if (m_motherboardHardwareMonitorMediator == null)
            {
                return bSuccess;
            }

            m_motherboardHardwareMonitorMediator.ReadUseFlag(out currentFlag);

            // The rule, not the caller, decides the resulting flag. For example, passing None on
            // Unloaded yields whatever the rule keeps from the current flag.
            HardwareMonitorUseFlagRule.ToByUserInterface(newFlag, currentFlag, out destinationFlag);

            // Skipping the write when nothing changes avoids a store write on every Loaded or
            // Unloaded event.
            if (destinationFlag == currentFlag)
            {
                bSuccess = true;
                return bSuccess;
            }

            bSuccess = m_motherboardHardwareMonitorMediator.WriteUseFlag(destinationFlag);

            return bSuccess;
        }

        /// <summary>
        /// Turns motherboard readings into temperature items and passes them to the panel with an
        /// empty fan list. Events from other sender types and empty readings are ignored.
        /// </summary>
        private void RegMotherboardMediator_DataAvailable(object sender, HardwareMonitoredDataAvailableEventArgs e)
        {
            RegMotherboardMediator senderSource = null;
            List<UserControlData> fanHwmDatas = null;
            List<UserControlData> tmpHwmDatas = null;


            senderSource = (sender as RegMotherboardMediator);

            if (senderSource == null)
            {
                return;
            }

            if (e.NewData.Count == 0)
            {
                return;
            }

            fanHwmDatas = new List<UserControlData>();
            tmpHwmDatas = new List<UserControlData>();

            HIDDataConverter.To(e.NewData, SensorTypes.Temperature, ref tmpHwmDatas);

            // The panel update is queued on the application dispatcher, so the panel is touched
            // only on the dispatcher thread whatever thread raised DataAvailable.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                this.ucSmartFanProductViewAdvancedPanel.UpdateHardwareMonitor(fanHwmDatas, tmpHwmDatas);
            }));
        }
        #endregion Private Methods - Motherboard Monitor

        #region Private Methods - Graphics Card Monitor
        /// <summary>
        /// Fills the list with graphics-card temperature names and clears it first, in the same way
        /// as the motherboard version. The title builder relies on that clear when it reuses its
        /// temporary list.
        /// </summary>
        private void RetrieveTemperatureInputTitle4GraphicsCard(ref List<UserControlData> pCurrentTemperatureInputDatas)
        {
            List<HardwareMonitoredData> newHardwareMonitorDatas = null;

            if (pCurrentTemperatureInputDatas == null)
            {
                return;
            }

            if (pCurrentTemperatureInputDatas.Count > 0)
            {
                pCurrentTemperatureInputDatas.Clear();
            }

            if (m_graphicsCardHardwareMonitorMediator == null)
            {
                return;
            }

            newHardwareMonitorDatas = new List<HardwareMonitoredData>();

            m_graphicsCardHardwareMonitorMediator.Read(ref newHardwareMonitorDatas);

            if (newHardwareMonitorDatas.Count == 0)
            {
                return;
            }

            HIDDataConverter.To(newHardwareMonitorDatas, SensorTypes.Temperature, ref pCurrentTemperatureInputDatas);
        }

        /// <summary>
        /// Initialize HwMediator for GraphicsCard.
        /// </summary>
        /// <returns>bool</returns>
        private bool InitGraphicsCardMediator()
        {
            // Creates the graphics-card mediator once and subscribes to DataAvailable once;
            // repeated calls return true without changes.
            if (m_graphicsCardHardwareMonitorMediator != null)
            {
                return true;
            }

            m_graphicsCardHardwareMonitorMediator = new RegGraphicsCardMediator("SmartFanSensord");
            m_graphicsCardHardwareMonitorMediator.DataAvailable += new EventHandler<HardwareMonitoredDataAvailableEventArgs>(RegGraphicsCardMediator_DataAvailable);

            return true;
        }

        /// <summary>
        /// Change use flag for using GraphicsCard mediator.
        /// </summary>
        /// <param name="newFlag"></param>
        /// <returns>bool</returns>
        private bool ChangeUseFlag4GraphicsCardMediator(HardwareMonitorUseFlags newFlag)
        {
            // Same rule as the motherboard version: combine the flags through
            // HardwareMonitorUseFlagRule, write only on a change, and treat an unchanged flag as
            // success.
            bool bSuccess = false;
            HardwareMonitorUseFlags currentFlag = HardwareMonitorUseFlags.None;
            HardwareMonitorUseFlags destinationFlag = HardwareMonitorUseFlags.None;

            if (m_graphicsCardHardwareMonitorMediator == null)
            {
                return bSuccess;
            }

            m_graphicsCardHardwareMonitorMediator.ReadUseFlag(out currentFlag);

            HardwareMonitorUseFlagRule.ToByUserInterface(newFlag, currentFlag, out destinationFlag);

            if (destinationFlag == currentFlag)
            {
                bSuccess = true;
                return bSuccess;
            }

            bSuccess = m_graphicsCardHardwareMonitorMediator.WriteUseFlag(destinationFlag);

            return bSuccess;
        }

        /// <summary>
        /// Sends graphics-card temperatures to the panel with an empty fan list, queued on the
        /// application dispatcher. Other sender types and empty readings are ignored.
        /// </summary>
        private void RegGraphicsCardMediator_DataAvailable(object sender, HardwareMonitoredDataAvailableEventArgs e)
        {
            RegGraphicsCardMediator senderSource = null;
            List<UserControlData> fanHwmDatas = null;
            List<UserControlData> tmpHwmDatas = null;


            senderSource = (sender as RegGraphicsCardMediator);

            if (senderSource == null)
            {
                return;
            }

            if (e.NewData.Count == 0)
            {
                return;
            }

            fanHwmDatas = new List<UserControlData>();
            tmpHwmDatas = new List<UserControlData>();

            HIDDataConverter.To(e.NewData, SensorTypes.Temperature, ref tmpHwmDatas);

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                this.ucSmartFanProductViewAdvancedPanel.UpdateHardwareMonitor(fanHwmDatas, tmpHwmDatas);
            }));
        }
        #endregion Private Methods - GraphicsCard Monitor

        #region Private Methods - Timer
        /// <summary>
        /// Creates the polling timer and attaches the Tick handler once. A later call returns true
        /// without changing anything, so an interval passed on a second call is ignored; the
        /// constructor's call fixes it at three seconds.
        /// </summary>
        private bool InitHardwareMonitorTimer(TimeSpan newScanTime)
        {
            // Returning early keeps the Tick handler from being attached twice.
            if (m_hardwareMonitorDispatcherTimer != null)
            {
                return true;
            }

            if (m_hardwareMonitorDispatcherTimer == null)
            {
                m_hardwareMonitorDispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            }

            m_hardwareMonitorDispatcherTimer.Tick += new EventHandler(HardwareMonitorDispatcherTimer_Tick);
            m_hardwareMonitorDispatcherTimer.Interval = newScanTime;

            return true;
        }

        /// <summary>
        /// 啟動計時器
        /// </summary>
        /// <returns>bool</returns>
        private bool StartHardwareMonitorTimer()
        {
            // Starts polling and returns false only when no timer exists. A running timer is
            // stopped first, so the countdown restarts and the first tick after a reload comes one
            // full interval later.
            bool bSuccess = false;

            if (m_hardwareMonitorDispatcherTimer == null)
            {
                return bSuccess;
            }

            bSuccess = true;

            // Stop followed by Start resets the interval, so repeated Loaded events never cause an
            // early tick.
            if (m_hardwareMonitorDispatcherTimer.IsEnabled)
            {
                m_hardwareMonitorDispatcherTimer.Stop();
            }

            m_hardwareMonitorDispatcherTimer.Start();

            return bSuccess;
        }

        /// <summary>
        /// 停止計時器
        /// </summary>
        private void StopHardwareMonitorTimer()
        {
            // Stops polling if the timer exists and is running; otherwise it does nothing.
            if (m_hardwareMonitorDispatcherTimer == null)
            {
                return;
            }

            if (m_hardwareMonitorDispatcherTimer.IsEnabled)
            {
                m_hardwareMonitorDispatcherTimer.Stop();
            }
        }

        /// <summary>
        /// 檢查計時器是否正運作中
        /// </summary>
        /// <returns></returns>
        private bool CheckHardwareMonitorTimerRunning()
        {
            // Reports whether polling is active; false when no timer has been created.
            bool bSuccess = false;

            if (m_hardwareMonitorDispatcherTimer == null)
            {
                return bSuccess;
            }

            bSuccess = m_hardwareMonitorDispatcherTimer.IsEnabled;

            return bSuccess;
        }

        /// <summary>
        /// Polls the hub and refreshes the panel on the dispatcher thread. The timer is restarted
        /// in finally, even after an exception, so polling continues after a failed read.
        /// </summary>
        private void HardwareMonitorDispatcherTimer_Tick(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer senderTimer = null;
            List<UserControlData> newFanDatas = null;
            List<UserControlData> newTemperatureInputDatas = null;

            senderTimer = (sender as System.Windows.Threading.DispatcherTimer);

            if (senderTimer == null)
            {
                return;
            }

            // Going to update UI, so stop timer
            senderTimer.Stop();

            try
            {
                newFanDatas = new List<UserControlData>();
                newTemperatureInputDatas = new List<UserControlData>();

                // Only hub readings are polled here. Motherboard and graphics-card values reach
                // the panel separately through the mediator events.
                RetrieveHardwareMonitorDataFromFanHub(ref newFanDatas, ref newTemperatureInputDatas);

                this.ucSmartFanProductViewAdvancedPanel.UpdateHardwareMonitor(newFanDatas, newTemperatureInputDatas);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Restarting only after the update means the interval counts from the end of each
                // update. For example, an update that takes one second gives about four seconds
                // between the starts of consecutive polls.
                senderTimer.Start();
            }
        }
        #endregion Private Methods - Timer

    }
}
