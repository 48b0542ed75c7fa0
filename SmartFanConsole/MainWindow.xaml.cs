/*
 * Main window of a fan-hub control console, built on MahApps.Metro. The constructor hooks static
 * system events, reads the accent colour, app theme and board type from a skin manager, loads
 * language text and starts a sensor helper executable. On Loaded it detects fan hubs; for each
 * usable hub it enables control, creates a default profile group, pushes stored curves to the
 * device and attaches a firmware-status watcher, then fills the device panel. Clicks on the menu
 * bar and device panel swap one of three cached pages into mainPageContainerGrid, with
 * m_fanControlHubDevices indexed by each device's sequence ID. Skin, theme and language handlers
 * post their work through the dispatcher, and shutdown detaches the static events and disposes the
 * managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;

using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Norrano.Diagnostics;
using Norrano.SystemManagement;
using Norrano.SkinColor;
using Norrano.MultiLanguage;

using Norrano.FanHub.Devices;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.HumanInterfaceDevices;

using Norrano.Metro.SmartFan;

using Norrano.EnvironmentControl.Common;
using CoolingDevice_Fan = Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

using SmartFanConsole.MetroDialog;
using SmartFanConsole.Features.FanHub;
using SmartFanConsole.Themes;



namespace SmartFanConsole
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Constants

        const string REG_PROJECT_NAME = "SmartFan";

        const string STR_MESSAGEBOX_TITLE = "Smart Fan";
        const string STR_MESSAGEBOX_TITLE2 = "Smart Fan";

        const int VAL_POWER_RESUME_WAIT_TIME = 5000;

        const int VAL_CHANGE_SCENE_WAIT_TIME = 1000;
        const int VAL_QUICKLY_CHANGE_SCENE_WAIT_TIME = 500;

        /// <summary>
        /// XML language file name given to every MultiLanguageResource built in
        /// LoadLanguageResource and RetrieveText4MultiLanguage, so page text and dialog text come
        /// from the same file.
        /// </summary>
        const string STR_LANGUAGE_FILE_NAME = "SmartFanConsole.xml";

        #region Notification dialog
        const string STR_NODE_MB_MODEL_DIFFERENT = "MotherboardModelDifferent1";
        const string STR_MSG_MB_MODEL_DIFFERENT = "The fan profiles and system alert configuration are going to restore to default configuration, because the motherboard has been changed.";

        const string STR_NODE_ENGINE_SERVICE_NOT_INSTALL = "EngineServiceNotinstalled";
        const string STR_NODE_ENGINE_SERVICE_IS_STOPPED = "EngineServiceStoped";
        const string STR_NODE_ENGINE_SERVICE_IS_STARTING = "EngineServiceStarting";

        const string STR_MSG_ENGINE_SERVICE_NOT_INSTALL = "EasyTune engine is not installed.";
        const string STR_MSG_ENGINE_SERVICE_IS_STOPPED = "EasyTune engine has stopped. This applicaton is going to close.";
        const string STR_MSG_ENGINE_SERVICE_IS_STARTING = "EasyTune engine is re-starting. Please wait.";
        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Created once by InitLanguageResource. LoadUserControl and the language-change handlers
        /// read it for the active language and its flow direction, and Dispatcher_ShutdownStarted
        /// disposes it. If its constructor throws, it stays null; the GetLanguage call in
        /// LoadUserControl then throws inside that method's try, and the page load returns false.
        /// </summary>
        MultiLanguagePath m_cultureManager;
        /// <summary>
        /// Created once by InitAccentColorChangedEventHandler, which also subscribes to its accent
        /// and theme change events at that point. Dispatcher_ShutdownStarted disposes it.
        /// </summary>
        GuiSkinInfo m_themeManager;
        /// <summary>
        /// Dependency property holding the board type read from the skin manager. It defaults to
        /// Unknown, and InitGuiResource sets it once during construction.
        /// </summary>
        public static readonly DependencyProperty MotherboardProductTypeProperty =
                                   DependencyProperty.Register("MotherboardProductType",
                                                                typeof(MotherboardProductTypes),
                                                                typeof(MainWindow),
                                                                new UIPropertyMetadata(MotherboardProductTypes.Unknown));

        /// <summary>
        /// Dependency property, so the hardware-monitor panel can bind its own AccentColor to this
        /// one two-way (see LoadFanHubHardwareMonitorUserControl). It defaults to Blue, the same
        /// value the constructor assigns.
        /// </summary>
        public static readonly DependencyProperty AccentColorProperty =
                           DependencyProperty.Register("AccentColor",
                                                        typeof(GuiAccentColors),
                                                        typeof(MainWindow),
                                                        new UIPropertyMetadata(GuiAccentColors.Blue));

        /// <summary>
        /// Pages are created lazily on first use and kept afterwards. Switching between them only
        /// re-parents the cached instance, and a page is re-initialized only when the requested
        /// device sequence ID differs from the one it holds.
        /// </summary>
        FanHubEasyUserControl m_fanHubEasyUserControl;
        FanHubAdvancedUserControl m_fanHubAdvancedUserControl;
        FanHubHardwareMonitorPlotPanel m_fanHubHardwareMonitorPlotPanel;

        /// <summary>
        /// Filled by InitFanHubDevices. A hub's position in this list is its sequence ID: it
        /// becomes ProductDeviceInfo.SequenceID, the first argument of FanHubDeviceInfoConverter.To
        /// and the index every page loader uses. Reordering or rebuilding the list without
        /// rebuilding the device panel would point existing sequence IDs at different hardware.
        /// </summary>
        List<IFanControlHubBase> m_fanControlHubDevices;
        /// <summary>
        /// One reader per hub, created by InitFanHubFirmwareControlStatus. Their EnableChanged
        /// events keep the enabled state of the main page grid in step with the firmware's control
        /// flag, and they are disposed at shutdown.
        /// </summary>
        List<FanHubFirmwareControlStatus> m_fanHubFirmwareControlStatusReaders;
        #endregion

        #region Properties
        /// <summary>
        /// Set true on the first Loaded event. WPF can raise Loaded again when a window is re-added
        /// to a visual tree, and this flag keeps device initialization from running twice.
        /// </summary>
        public bool HasLoaded { get; protected set; }
        public GuiAccentColors AccentColor
        {
            get { return (GuiAccentColors)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }
        /// <summary>
        /// Last theme applied by ChangeAppTheme. It starts as Unknown, so the first real theme
        /// passed in is always applied.
        /// </summary>
        public AppThemeTypes AppTheme { get; set; }
        public bool SmartFanGNXXXXStatus { get; set; }
        public MotherboardProductTypes MotherboardProductType
        {
            get { return (MotherboardProductTypes)GetValue(MotherboardProductTypeProperty); }
            set { SetValue(MotherboardProductTypeProperty, value); }
        }
        #endregion

        public MainWindow()
        {
            // Must run first: every later step touches named XAML elements such as
            // titleBarNavigationMenuBar or mainPageContainerGrid.
            InitializeComponent();

            HasLoaded = false;
            // Because AccentColor is already Blue here, ChangeSkin(Blue) during InitGuiResource
            // returns at its first equality check. That is why InitGuiResource applies the Blue
            // image resources itself.
            AccentColor = GuiAccentColors.Blue;
            AppTheme = AppThemeTypes.Unknown;
            SmartFanGNXXXXStatus = false;

            // MahApps.Metro setting that keeps the right-side window commands and the window
            // buttons from drawing over the window content.
            RightWindowCommandsOverlayBehavior = WindowCommandsOverlayBehavior.Never;
            WindowButtonCommandsOverlayBehavior = WindowCommandsOverlayBehavior.Never;

            InitEventHandlers();

            InitObjects();

            // The window is hidden from the taskbar while it is built. MainWindow_Loaded posts the
            // switch back to true, so the taskbar entry appears only after the first layout pass.
            ShowInTaskbar = false;

            InitGuiResource();

            // Runs on the UI thread inside the constructor. When the helper is not already
            // running, this blocks window creation for the 3000 ms wait inside
            // RunSmartFanSensordExe.
            RunSmartFanSensordExe();
        }

        /// <summary>
        /// SystemEvents events are static, so these handlers stay attached beyond the window's
        /// lifetime unless Dispatcher_ShutdownStarted removes them. Loaded and ShutdownStarted are
        /// attached here, before any other initialization, so neither can be missed.
        /// </summary>
        private void InitEventHandlers()
        {
            //Window's event
            Loaded += MainWindow_Loaded;

            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            //register power mode changed event handler
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            //register user preference changed event handler
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        private bool InitObjects()
        {
            bool bRetVal = false;

            return bRetVal;
        }

        /// <summary>
        /// Order matters: the skin manager values are read first, then the accent, image resources,
        /// theme, board type and glow brush are applied from them, and language resources load
        /// last. Each step uses only the values returned by the first call, not the window
        /// properties.
        /// </summary>
        private void InitGuiResource()
        {
            GuiAccentColors newAccentColor = GuiAccentColors.Blue;
            AppThemeTypes newAppThemeType = AppThemeTypes.Unknown;
            MotherboardProductTypes newMotherboardProductType = MotherboardProductTypes.Unknown;

            //init gui skin color setting and register event handler for monitoring GUI color change
            InitAccentColorChangedEventHandler(out newAccentColor, out newAppThemeType, out newMotherboardProductType);

            ChangeWindowIcon(newAccentColor);
            ChangeSkin(newAccentColor);

            //resource must be initalized
            if (newAccentColor == GuiAccentColors.Blue)
            {
                // ChangeSkin skips all work when the requested colour equals AccentColor, which
                // the constructor has already set to Blue. For a Blue start the image resources
                // are therefore applied here; for any other colour ChangeSkin applies them itself.
                ChangeImageResource(newAccentColor);
            }

            ChangeAppTheme(newAppThemeType);
            MotherboardProductType = newMotherboardProductType;

            // Applies a glow brush only when the board type is Unknown; other types leave
            // GlowBrush and NonActiveGlowBrush as they are.
            ChangeAppGlowBrush(newMotherboardProductType);

            // Language text is loaded last. When the active language is "eng", no resource is
            // loaded and the window keeps the text defined in XAML.
            InitLanguageResource();
        }

        //pre-set the all fan speed calibration data.
        //user don't not want do the calibration sequence one by one
        private bool CreateProfiles4FanHub(int fanHubSequenceID)
        {
            // Runs only when the hub has no selected profile group yet. If the selection register
            // reads successfully, the method returns true at once. Otherwise it adds a group
            // labelled "Profile" to the group map, records the index it gets back as the
            // selection, writes the default fan levels into that group and copies the group into
            // the current profile. Any failed step returns false, and the finally block disposes
            // whichever register objects exist, also on early returns. A first call on a new hub
            // therefore creates the group, and every later call returns immediately.
            bool blResult = false;

            FanHubDeviceInfo fanHubDeviceInfo = null;
            FanHubProfileCreator fanHubProfileCreator = null;
            int iCurrentHubDevice;
            FanHubProfileGroupSelectionRegister myRegisterGroup = null;

            uint uiGroupIndex = 0;
            FanHubProfileRegisterCurrent givenFanHubDeviceFanProfileCurrent = null;
            string strProfileDescription = "Profile";

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0) ||
                (fanHubSequenceID >= m_fanControlHubDevices.Count))
            {
                return blResult;
            }
            else
            {
                iCurrentHubDevice = fanHubSequenceID;
            }

            try
            {
                // Fills fanHubDeviceInfo from the hub's vendor, product ID and channel counts.
                // Every register object below is keyed by this info together with the converter's
                // ProductName and DeviceName, so this call must come first.
                FanHubDeviceInfoConverter.To((uint)fanHubSequenceID,
                                             m_fanControlHubDevices[iCurrentHubDevice].Vendor,
                                             m_fanControlHubDevices[iCurrentHubDevice].ProductID,
                                             (uint)m_fanControlHubDevices[iCurrentHubDevice].FanControlCount,
                                             (uint)m_fanControlHubDevices[iCurrentHubDevice].TemperatureInCount,
                                             ref fanHubDeviceInfo);

                myRegisterGroup = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName,
                                                                          FanHubDeviceInfoConverter.DeviceName,
                                                                          fanHubDeviceInfo);

                // A successful read means a group index is already stored. The method returns true
                // without touching the existing profiles, which keeps earlier user settings.
                blResult = myRegisterGroup.Read(ref uiGroupIndex);
                if (blResult == true)
                {
                    return blResult;
                }

                // Adds a group map entry described as "Profile". The group's index comes back
                // through uiGroupIndex and is used by every write below.
                blResult = new FanHubProfileGroupMapRegister(FanHubDeviceInfoConverter.ProductName,
                                                             FanHubDeviceInfoConverter.DeviceName,
                                                             fanHubDeviceInfo).Write(strProfileDescription,
                                                                                 ref uiGroupIndex);
                if (blResult == false)
                {
                    return blResult;
                }

                // Stores the new index as the selected group. A later call then finds it in the
                // Read above and skips creation, and SetupFanHubByProfile reads the same index.
                blResult = myRegisterGroup.Write(uiGroupIndex);
                if (blResult == false)
                {
                    return blResult;
                }

                fanHubProfileCreator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName,
                                                                FanHubDeviceInfoConverter.DeviceName,
                                                                fanHubDeviceInfo,
                                                                uiGroupIndex);

                // Writes the library's default smart-fan level data into the new group, so every
                // channel starts with a curve and need not be configured one by one.
                blResult = fanHubProfileCreator.Write(CoolingDevice_Fan.SmartFanLevels.Data);
                if (blResult == false)
                {
                    return blResult;
                }


                //set to fan hub device, by current group fan curves
                givenFanHubDeviceFanProfileCurrent = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName,
                                                                                      FanHubDeviceInfoConverter.DeviceName,
                                                                                      fanHubDeviceInfo,
                                                                                      uiGroupIndex,
                                                                                      false);
                // Copies the group's curves into the "current" profile record.
                // SetupFanHubByProfile reads that record back, channel by channel, and sends it to
                // the device.
                blResult = givenFanHubDeviceFanProfileCurrent.CopyFromGroupIndex();
            }
            catch (System.Exception e)
            {
                // Any exception is logged to the console and reported as false. The finally block
                // below still disposes the register objects.
                Console.WriteLine(e);
                blResult = false;
            }
            finally
            {
                //release resources
                if (fanHubProfileCreator != null)
                {
                    fanHubProfileCreator.Dispose();
                }
                if (myRegisterGroup != null)
                {
                    myRegisterGroup.Dispose();
                }
                if (givenFanHubDeviceFanProfileCurrent != null)
                {
                    givenFanHubDeviceFanProfileCurrent.Dispose();
                }
            }

            return blResult;
        }

        /// <summary>
        /// Builds a flag of present device types and picks the one to show first, preferring
        /// Motherboard over FanHub. Examples: hub and board both present give flag
        /// FanHub|Motherboard and selection Motherboard; only a hub gives FanHub/FanHub; nothing
        /// found gives None/None, which MainWindow_Loaded turns into the "not found" dialog.
        /// </summary>
        private void RetrieveCurrentProductDeviceFlag(out ProductDeviceTypes pCurrentProductDeviceFlag,
                                                      out ProductDeviceTypes pNewProductDeviceSelection)
        {
            pCurrentProductDeviceFlag = ProductDeviceTypes.None;
            pNewProductDeviceSelection = ProductDeviceTypes.None;

            //check fan hub exist
            if (CheckFanHubExist() == true)
            {
                // Assigns rather than ORs, so it must stay before the Motherboard check, which
                // uses |= to add its bit.
                pCurrentProductDeviceFlag = ProductDeviceTypes.FanHub;
            }

            //check main board exist
            if (CheckMotherboardExist() == true)
            {
                pCurrentProductDeviceFlag |= ProductDeviceTypes.Motherboard;
            }

            if ((pCurrentProductDeviceFlag & ProductDeviceTypes.Motherboard) == ProductDeviceTypes.Motherboard)
            {
                pNewProductDeviceSelection = ProductDeviceTypes.Motherboard;
            }
            else if ((pCurrentProductDeviceFlag & ProductDeviceTypes.FanHub) == ProductDeviceTypes.FanHub)
            {
                pNewProductDeviceSelection = ProductDeviceTypes.FanHub;
            }
        }

        private bool CheckFanHubExist()
        {
            return FanHubDeviceManagement.Instance.IsAnyDeviceConnect();
        }

        /// <summary>
        /// Pushes stored fan curves from the registry profile to the hub. The method reads the
        /// selected group index, opens that group's current profile and, for each fan channel with
        /// stored data, converts the curve and sends it with Set. It returns true if at least one
        /// channel's Set succeeded. If the profile record does not exist, it returns the result of
        /// the group index read.
        /// </summary>
        private bool SetupFanHubByProfile(int fanHubSequenceID)
        {
            bool blResult = false;
            bool blSetOperation = false;
            FanHubProfileRegisterCurrent profile = null;

            FanHubDeviceInfo fanHubDeviceInfo = null;
            int currentHubDevice;

            uint uicurrentProfileIndex = 0;

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0) ||
                (fanHubSequenceID > m_fanControlHubDevices.Count))
            {
                return blResult;
            }

            currentHubDevice = fanHubSequenceID;

            //by fanHubSequenceID, retrieve the information of product name, device name and the count of fan control channels
            FanHubDeviceInfoConverter.To((uint)currentHubDevice,
                                         m_fanControlHubDevices[currentHubDevice].Vendor,
                                         m_fanControlHubDevices[currentHubDevice].ProductID,
                                         (uint)m_fanControlHubDevices[currentHubDevice].FanControlCount,
                                         (uint)m_fanControlHubDevices[currentHubDevice].TemperatureInCount,
                                         ref fanHubDeviceInfo);

            FanHubProfileGroupSelectionRegister myRegisterGroup = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName,
                                                                                                          FanHubDeviceInfoConverter.DeviceName,
                                                                                                         fanHubDeviceInfo);

            // If the read fails, uicurrentProfileIndex stays 0 and the profile below is opened for
            // group 0. The read's result is what the method returns when that profile does not
            // exist.
            blResult = myRegisterGroup.Read(ref uicurrentProfileIndex);

            //release resource
            myRegisterGroup.Dispose();

            try
            {
                // The group-selection register is already disposed at this point, so only this
                // profile object is held while channels are written, and the finally block
                // releases it.
                profile = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, fanHubDeviceInfo, uicurrentProfileIndex, false);
                //check whether the devices exists in profile or not
                if (profile.IsExist() == false)
                {
                    return blResult;
                }

                // The loop runs over FanControlCount taken from the converted device info, so
                // channel indices match those used for the registry profile. Example: a hub with 8
                // fan channels makes up to 8 reads and 8 Set calls.
                for (int iChannel = 0; iChannel < fanHubDeviceInfo.FanControlCount; iChannel++)
                {
                    CoolingDevice_Fan.SmartFanMultiCurveConfig myCurveConfig = new CoolingDevice_Fan.SmartFanMultiCurveConfig();
                    FanControlConfig myFanControlConfig = new FanControlConfig();

                    //Retrieve the calibration data on the profile registry
                    if (profile.Read(iChannel, ref myCurveConfig) == true)
                    {
                        //convert MMT Curve to HID Curve
                        Utilities.HIDDataConverter.To(myCurveConfig, ref myFanControlConfig);

                        //Set the pre-configured curves to fan hub device
                        if (m_fanControlHubDevices[currentHubDevice].Set(iChannel, myFanControlConfig) == true)
                        {
                            blSetOperation = true;
                        }
                        // Pauses 100 ms after each channel that had stored data, whether its Set
                        // succeeded or not. Channels without data are skipped with no pause.
                        Thread.Sleep(100);
                    }
                }

                // Example: of three channels, only channel 1's Set returns true, so blSetOperation
                // is true and the method reports success.
                blResult = blSetOperation;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                blResult = false;
            }
            finally
            {
                // release resource
                if (profile != null)
                {
                    profile.Dispose();
                }
            }

            return blResult;
        }

        /// <summary>
        /// Rebuilds the caller's list with one ProductDeviceInfo per connected hub, in the order of
        /// m_fanControlHubDevices. SequenceID is the list index, which ties each panel entry back
        /// to its hub. Every entry gets the same fixed title and the FanHub type. A null list or an
        /// empty hub list leaves the caller with an empty list.
        /// </summary>
        private bool RetrieveProductDeviceInfo4FanHub(ref List<ProductDeviceInfo> pCurrentProductDeviceInfos)
        {
            bool blResult = false;
            uint uiFanHubDeviceCount;

            if (pCurrentProductDeviceInfos == null)
            {
                return blResult;
            }

            //empty buffer data
            if (pCurrentProductDeviceInfos.Count > 0)
            {
                pCurrentProductDeviceInfos.Clear();
            }

            if ((m_fanControlHubDevices == null) || (m_fanControlHubDevices.Count == 0))
            {
                return blResult;
            }

            uiFanHubDeviceCount = (uint)m_fanControlHubDevices.Count;
            for (int i = 0; i < (int)uiFanHubDeviceCount; i++)
            {
                ProductDeviceInfo newDeviceInfo = new ProductDeviceInfo
                {
                    Title = "SELTEVIA RGB FAN COMMANDER",
                    Type = ProductDeviceTypes.FanHub,
                    SequenceID = (uint)i,
                    VendorID = m_fanControlHubDevices[i].Vendor,
                    ProductID = m_fanControlHubDevices[i].ProductID,
                    FanControlCount = (uint)m_fanControlHubDevices[i].FanControlCount,
                    TemperatureInCount = (uint)m_fanControlHubDevices[i].TemperatureInCount
                };
                pCurrentProductDeviceInfos.Add(newDeviceInfo);
            }

            return blResult;
        }

        private bool CheckMotherboardExist()
        {
            bool blResult = false;
            return blResult;
        }

        /// <summary>
        /// Enables or disables the menu bar, the device panel and the page area together.
        /// MainWindow_Loaded uses this to lock the whole UI until a page has loaded.
        /// </summary>
        private void EnableControlArea(bool bEnable)
        {
            titleBarNavigationMenuBar.IsEnabled = bEnable;
            ucProductDevicePanel.IsEnabled = bEnable;
            mainPageContainerGrid.IsEnabled = bEnable;
        }

        /// <summary>
        /// Lets the page area differ from the navigation controls. This keeps menus usable while a
        /// hub's control port is full or its firmware control is off.
        /// </summary>
        private void EnableControlArea(bool bEnable, bool bEnableMainPageContainerGrid)
        {
            titleBarNavigationMenuBar.IsEnabled = bEnable;
            ucProductDevicePanel.IsEnabled = bEnable;

            mainPageContainerGrid.IsEnabled = bEnableMainPageContainerGrid;
        }

        /// <summary>
        /// Pushes detection results to the UI. Selection and PreviousSelection both get the same
        /// type, so no change is pending at start-up. Device entries are built only when the FanHub
        /// bit is set, and InitializeDeviceInfo is called only with a non-empty list. The menu
        /// bar's Product is set last from the chosen selection.
        /// </summary>
        private void InitControlArea4ProductDeviceType(ProductDeviceTypes newProductDeviceFlag,
                                                       ProductDeviceTypes newProductDeviceSelection)
        {
            List<ProductDeviceInfo> pCurrentProductDeviceInfos = null;

            ucProductDevicePanel.Flag = newProductDeviceFlag;
            ucProductDevicePanel.Selection.Type = newProductDeviceSelection;
            ucProductDevicePanel.PreviousSelection.Type = newProductDeviceSelection;

            if (newProductDeviceFlag.HasFlag(ProductDeviceTypes.FanHub) == true)
            {
                pCurrentProductDeviceInfos = new List<ProductDeviceInfo>();
                RetrieveProductDeviceInfo4FanHub(ref pCurrentProductDeviceInfos);
            }

            if ((pCurrentProductDeviceInfos != null) && (pCurrentProductDeviceInfos.Count > 0))
            {
                ucProductDevicePanel.InitializeDeviceInfo(pCurrentProductDeviceInfos);
            }

            titleBarNavigationMenuBar.Product = newProductDeviceSelection;
        }

        /// <summary>
        /// Refreshes the hub list from FanHubDeviceManagement and prepares each hub. Each hub is
        /// initialized if needed and its firmware info is read. Hubs whose control port is full are
        /// skipped entirely. The others get fan control enabled if it is off, a default profile
        /// group if none exists, and their stored curves. CreateProfiles4FanHub must run before
        /// SetupFanHubByProfile, because the latter reads the group index and current profile
        /// written by the former. The method returns true as soon as the list is fetched, even when
        /// no hub is found.
        /// </summary>
        private bool InitFanHubDevices()
        {
            bool blResult = false;

            FanHubFirmwareInfo fanHubFirmwareInfo = null;
            bool ExternalConnectorIsFull = false;

            if (m_fanControlHubDevices == null)
            {
                m_fanControlHubDevices = new List<IFanControlHubBase>();
            }

            if (m_fanControlHubDevices.Count > 0)
            {
                //release resource
                m_fanControlHubDevices.Clear();
            }

            // The library fills the list through ref. The list was cleared just before, so its
            // indices start at 0 and match the sequence IDs used elsewhere.
            FanHubDeviceManagement.Instance.Get(ref m_fanControlHubDevices);
            blResult = true;

            if (m_fanControlHubDevices.Count == 0)
            {
                return blResult;
            }

            for (int i = 0; i < m_fanControlHubDevices.Count; i++)
            {
                if (m_fanControlHubDevices[i].IsInitialized == false)
                {
                    m_fanControlHubDevices[i].Initialize();
                }

                m_fanControlHubDevices[i].GetInfo(ref fanHubFirmwareInfo);
                if (fanHubFirmwareInfo != null)
                {
                    // A full control port excludes the hub from enabling, profile creation and
                    // curve setup below. Its page area is also kept disabled when it is shown (see
                    // InitMainPageContainerGrid4FanHub).
                    ExternalConnectorIsFull = fanHubFirmwareInfo.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.ControlPortFull);

                    if ((fanHubFirmwareInfo != null) && (ExternalConnectorIsFull == false))
                    {
                        if (fanHubFirmwareInfo.FanControlStatus == false)
                        {
                            // Turns on fan control in the hub firmware only when its status
                            // reports it off, so an already enabled hub receives no Enable call.
                            m_fanControlHubDevices[i].Enable(true);
                        }

                        #region For fan hub user experience

                        //create default profiles to firmware
                        CreateProfiles4FanHub(i);

                        #endregion

                        //setup fan speed control by profile
                        SetupFanHubByProfile(i);
                    }
                }
            }

            return blResult;
        }

        private bool InitMainPageContainerGrid4FanHub(ProductDeviceInfo newProductDeviceInfo,
                                                      NavigationMenuBarItemTypes newNavigationMenuBarItemType)
        {
            // Unwraps the panel entry's SequenceID as the list index for the overload below.
            return InitMainPageContainerGrid4FanHub((int)newProductDeviceInfo.SequenceID, newNavigationMenuBarItemType);
        }

        /// <summary>
        /// Shows a page for one hub and then unlocks the UI. Menu types other than Easy, Advanced
        /// and HardwareMonitor fall back to Easy; for example, a current selection of Setting opens
        /// the Easy page. Nothing happens if the index is out of range or the panel has no FanHub
        /// flag. If the page fails to load, the method returns false before EnableControlArea, so
        /// the areas disabled during loading stay disabled.
        /// </summary>
        private bool InitMainPageContainerGrid4FanHub(int fanHubDeviceIndex,
                                                      NavigationMenuBarItemTypes newNavigationMenuBarItemType)
        {
            bool blResult = false;

            FanHubFirmwareInfo fanHubFirmwareInfo = null;
            bool ExternalConnectorIsFull = false;
            NavigationMenuBarItemTypes interfaceType = NavigationMenuBarItemTypes.Unknown;

            if (m_fanControlHubDevices == null)
            {
                return blResult;
            }

            if (fanHubDeviceIndex >= m_fanControlHubDevices.Count)
            {
                return blResult;
            }

            if (ucProductDevicePanel.Flag.HasFlag(ProductDeviceTypes.FanHub) == false)
            {
                return blResult;
            }

            //record last input profile
            if (newNavigationMenuBarItemType ==  NavigationMenuBarItemTypes.Easy ||
                newNavigationMenuBarItemType == NavigationMenuBarItemTypes.Advanced ||
                newNavigationMenuBarItemType == NavigationMenuBarItemTypes.HardwareMonitor)
            {
                interfaceType = newNavigationMenuBarItemType;
            }
            else
            {
                interfaceType = NavigationMenuBarItemTypes.Easy;
            }

            // Needs m_cultureManager for the flow direction. A false result here leaves the grid
            // as LoadUserControl left it.
            blResult = LoadUserControl(interfaceType, fanHubDeviceIndex);
            if (blResult == false)
            {
                return blResult;
            }

            m_fanControlHubDevices[fanHubDeviceIndex].GetInfo(ref fanHubFirmwareInfo);
            if (fanHubFirmwareInfo != null)
            {
                ExternalConnectorIsFull = fanHubFirmwareInfo.ExternalConnectorStatus.HasFlag(HIDExternalConnectorStatus.ControlPortFull);
            }

            // Menus are always re-enabled, and the page area only when the hub's control port is
            // not full. If GetInfo yields null, ExternalConnectorIsFull stays false and the page
            // area is enabled.
            EnableControlArea(true, !ExternalConnectorIsFull);

            return blResult;
        }

        private void ChangeProductDevicePanelWidth(ProductDeviceTypes currentProductDeviceType,
                                                   NavigationMenuBarItemTypes currentNavigationMenuBarItemType)
        {
            if (currentProductDeviceType == ProductDeviceTypes.FanHub)
            {
                ChangeProductDevicePanelWidth4FanHub(currentNavigationMenuBarItemType);
            }
        }

        /// <summary>
        /// Despite the method name, this changes the device panel's orientation: horizontal for the
        /// Easy page, vertical for Advanced and HardwareMonitor. Any other page type leaves the
        /// orientation unchanged.
        /// </summary>
        private void ChangeProductDevicePanelWidth4FanHub(NavigationMenuBarItemTypes currentNavigationMenuBarItemType)
        {
            switch (currentNavigationMenuBarItemType)
            {
                case NavigationMenuBarItemTypes.Easy:
                    ucProductDevicePanel.Orientation = Orientation.Horizontal;
                    return;
                case NavigationMenuBarItemTypes.Advanced:
                case NavigationMenuBarItemTypes.HardwareMonitor:
                    ucProductDevicePanel.Orientation = Orientation.Vertical;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Resolves the flow direction from the active language, then hands off to the loader for
        /// the requested page. An unsupported language keeps LeftToRight. Page types without a
        /// loader (CPUTweak, Tool, Setting, System, About and others) return false and leave the
        /// grid's current child in place. Unknown returns false before any work, and exceptions are
        /// logged and reported as false.
        /// </summary>
        private bool LoadUserControl(NavigationMenuBarItemTypes newNavigationMenuBarItemType,
                                     int newProductDeviceIndex)
        {
            bool blResult = false;

            String strCountry = String.Empty;
            FlowDirection ltFlowDirection = FlowDirection.LeftToRight;

            if (newNavigationMenuBarItemType == NavigationMenuBarItemTypes.Unknown)
            {
                return blResult;
            }

            try
            {
                //retrieve language type 
                m_cultureManager.GetLanguage(out strCountry);
                if (m_cultureManager.IsSupport(strCountry))
                {
                    if (m_cultureManager.IsFlowDirectionRightToLeft(strCountry))
                    {
                        ltFlowDirection = FlowDirection.RightToLeft;
                    }
                    else
                    {
                        ltFlowDirection = FlowDirection.LeftToRight;
                    }
                }

                switch (newNavigationMenuBarItemType)
                {
                    case NavigationMenuBarItemTypes.Easy:
                        blResult = LoadFanHubEasyUserControl(newProductDeviceIndex, ltFlowDirection);
                        break;
                    case NavigationMenuBarItemTypes.Advanced:
                        blResult = LoadFanHubAdvancedUserControl(newProductDeviceIndex, ltFlowDirection);
                        break;
                    case NavigationMenuBarItemTypes.HardwareMonitor:
                        blResult = LoadFanHubHardwareMonitorUserControl(newProductDeviceIndex, ltFlowDirection);
                        break;
                    case NavigationMenuBarItemTypes.CPUTweak:
                        break;
                    case NavigationMenuBarItemTypes.Tool:
                        break;
                    case NavigationMenuBarItemTypes.Setting:
                        break;
                    case NavigationMenuBarItemTypes.System:
                        break;
                    case NavigationMenuBarItemTypes.About:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                DebugConsole.WriteLine(e, EventLogEntryType.Error);
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Shows the Easy page for one hub. The page is created and initialized on first use. Later
        /// it is re-initialized and refreshed only when the requested sequence ID differs from the
        /// one it holds, so returning to the same hub keeps its state. The grid is emptied before
        /// the page is added, because the grid holds one page at a time; any exception also empties
        /// it and returns false.
        /// </summary>
        private bool LoadFanHubEasyUserControl(int fanHubDeviceIndex, FlowDirection userInterfaceFlowDirection)
        {
            bool blResult = false;

            IFanControlHubBase currIFanControlHubBase = null;

            uint currentDeviceSequenceID = 0;

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0) ||
                (fanHubDeviceIndex >= m_fanControlHubDevices.Count))
            {
                return blResult;
            }

            currIFanControlHubBase = m_fanControlHubDevices[fanHubDeviceIndex];
            currentDeviceSequenceID = (uint)fanHubDeviceIndex;

            try
            {
                if (m_fanHubEasyUserControl == null)
                {
                    m_fanHubEasyUserControl = new FanHubEasyUserControl();
                    blResult = m_fanHubEasyUserControl.Initialize(currentDeviceSequenceID, currIFanControlHubBase);

                    if (blResult == false)
                    {
                        return blResult;
                    }
                }
                else
                {
                    // A newly created page is not refreshed after Initialize; only a switch to
                    // another hub triggers Refresh, which reloads the profile shown.
                    if (m_fanHubEasyUserControl.DeviceSequenceID != currentDeviceSequenceID)
                    {
                        blResult = m_fanHubEasyUserControl.Initialize(currentDeviceSequenceID, currIFanControlHubBase);
                        if (blResult == false)
                        {
                            return blResult;
                        }

                        //refresh ui profile
                        m_fanHubEasyUserControl.Refresh();
                    }
                }

                // The flow direction is written only when it differs. This is reapplied on every
                // load, so a language change made while another page was shown still takes effect
                // here.
                if (m_fanHubEasyUserControl.FlowDirection != userInterfaceFlowDirection)
                {
                    m_fanHubEasyUserControl.FlowDirection = userInterfaceFlowDirection;
                }

                if (mainPageContainerGrid.Children.Count > 0)
                {
                    mainPageContainerGrid.Children.Clear();
                }

                mainPageContainerGrid.Children.Add(m_fanHubEasyUserControl);
                blResult = true;
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e);

                mainPageContainerGrid.Children.Clear();
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Works like the Easy loader, with two differences: the device panel's current selection
        /// title is passed to Initialize, and the metric flag is recomputed on every load. The flag
        /// can therefore change between visits even when the page itself is reused.
        /// </summary>
        private bool LoadFanHubAdvancedUserControl(int fanHubDeviceIndex, FlowDirection userInterfaceFlowDirection)
        {
            bool blResult = false;

            IFanControlHubBase currIFanControlHubBase = null;
            uint currentDeviceSequenceID = 0;

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0) ||
                (fanHubDeviceIndex >= m_fanControlHubDevices.Count))
            {
                return blResult;
            }

            currIFanControlHubBase = m_fanControlHubDevices[fanHubDeviceIndex];
            currentDeviceSequenceID = (uint)fanHubDeviceIndex;

            try
            {
                if (m_fanHubAdvancedUserControl == null)
                {
                    m_fanHubAdvancedUserControl = new FanHubAdvancedUserControl();
                    blResult = m_fanHubAdvancedUserControl.Initialize(currentDeviceSequenceID, ucProductDevicePanel.Selection.Title, currIFanControlHubBase);
                    if (blResult == false)
                    {
                        return blResult;
                    }
                }
                else
                {
                    // Compares the sequence ID held by the cached page with the requested one. An
                    // equal ID skips both Initialize and Refresh.
                    if (m_fanHubAdvancedUserControl.DeviceSequenceID != currentDeviceSequenceID)
                    {
                        blResult = m_fanHubAdvancedUserControl.Initialize(currentDeviceSequenceID, ucProductDevicePanel.Selection.Title, currIFanControlHubBase);
                        if (blResult == false)
                        {
                            return blResult;
                        }

                        //refresh ui profile
                        m_fanHubAdvancedUserControl.Refresh();
                    }
                }

                if (m_fanHubAdvancedUserControl.FlowDirection != userInterfaceFlowDirection)
                {
                    m_fanHubAdvancedUserControl.FlowDirection = userInterfaceFlowDirection;
                }

                //set measurement system in AdvancedUserControl
                m_fanHubAdvancedUserControl.IsMetric = CheckMetricSystemForCountry();

                if (mainPageContainerGrid.Children.Count > 0)
                {
                    mainPageContainerGrid.Children.Clear();
                }

                mainPageContainerGrid.Children.Add(m_fanHubAdvancedUserControl);
                blResult = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                mainPageContainerGrid.Children.Clear();
                blResult = false;
            }

            return blResult;
        }

        /// <summary>
        /// Works like the Easy loader, except that no Refresh is called after re-initialization.
        /// The accent-colour binding is created only when the panel is first built.
        /// </summary>
        private bool LoadFanHubHardwareMonitorUserControl(int fanHubDeviceIndex, FlowDirection userInterfaceFlowDirection)
        {
            bool blResult = false;

            IFanControlHubBase currIFanControlHubBase = null;
            uint currentDeviceSequenceID = 0;

            Binding accentColorBinding;

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0) ||
                (fanHubDeviceIndex >= m_fanControlHubDevices.Count))
            {
                return blResult;
            }

            currIFanControlHubBase = m_fanControlHubDevices[fanHubDeviceIndex];
            currentDeviceSequenceID = (uint)fanHubDeviceIndex;

            try
            {
                if (m_fanHubHardwareMonitorPlotPanel == null)
                {
                    m_fanHubHardwareMonitorPlotPanel = new FanHubHardwareMonitorPlotPanel();
                    blResult = m_fanHubHardwareMonitorPlotPanel.Initialize(currentDeviceSequenceID, currIFanControlHubBase);

                    if (blResult == false)
                    {
                        return blResult;
                    }

                    // Binds the panel's AccentColor to this window's AccentColor two-way, so a
                    // skin change through ChangeSkin reaches the plot panel, and a value the panel
                    // writes flows back to the window. Because the panel is cached, this binding
                    // is made once and survives later re-initialization.
                    accentColorBinding = new Binding("AccentColor") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    m_fanHubHardwareMonitorPlotPanel.SetBinding(FanHubHardwareMonitorPlotPanel.AccentColorProperty, accentColorBinding);
                }
                else
                {
                    if (m_fanHubHardwareMonitorPlotPanel.DeviceSequenceID != currentDeviceSequenceID)
                    {
                        blResult = m_fanHubHardwareMonitorPlotPanel.Initialize(currentDeviceSequenceID, currIFanControlHubBase);
                        if (blResult == false)
                        {
                            return blResult;
                        }
                    }
                }

                if (m_fanHubHardwareMonitorPlotPanel.FlowDirection != userInterfaceFlowDirection)
                {
                    m_fanHubHardwareMonitorPlotPanel.FlowDirection = userInterfaceFlowDirection;
                }

                if (mainPageContainerGrid.Children.Count > 0)
                {
                    mainPageContainerGrid.Children.Clear();
                }

                mainPageContainerGrid.Children.Add(m_fanHubHardwareMonitorPlotPanel);
                blResult = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                mainPageContainerGrid.Children.Clear();
                blResult = false;
            }

            return blResult;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ProductDeviceTypes newProductDeviceFlag = ProductDeviceTypes.None;
            ProductDeviceTypes newProductDeviceSelection = ProductDeviceTypes.None;

            Stopwatch sw = null;

            // Guards against a repeated Loaded event, which would otherwise re-enumerate hubs,
            // rewrite profiles and add a second set of firmware-status readers.
            if (HasLoaded == true)
            {
                return;
            }

            HasLoaded = true;
            if (ShowInTaskbar == false)
            {
                // Posted at Normal priority so the taskbar entry appears after this handler
                // returns, not during the first Loaded pass.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => { ShowInTaskbar = true; }));
            }

            // Locks the menus, device panel and page area until a page has loaded.
            // InitMainPageContainerGrid4FanHub or a firmware-status change re-enables them.
            EnableControlArea(false);

            //첫 번째 진입 시 유효한 제품을 확인
            RetrieveCurrentProductDeviceFlag(out newProductDeviceFlag, out newProductDeviceSelection);

            //first, initalize fan hub devices, when SmartFan open successed
            sw = System.Diagnostics.Stopwatch.StartNew();

            //check to init resource for fan hub device
            if (newProductDeviceFlag.HasFlag(ProductDeviceTypes.FanHub) == true)
            {
                // Runs before the firmware-status readers and the device panel, since both read
                // m_fanControlHubDevices. Each phase is timed with the stopwatch and written to
                // the console.
                InitFanHubDevices();
                sw.Stop();
                Console.WriteLine(String.Format("InitFanHubDevices is spent {0} ms",sw.ElapsedMilliseconds));

                //check to reset smart fan control firmware disabled status 
                sw.Restart();
                // Creates one status reader per hub found by InitFanHubDevices, so it must come
                // after that call.
                InitFanHubFirmwareControlStatus();
                sw.Stop();
                Console.WriteLine(String.Format("InitFanHubFirmwareControlStatus is spent {0} ms",sw.ElapsedMilliseconds));

            }

            sw.Restart();
            InitControlArea4ProductDeviceType(newProductDeviceFlag, newProductDeviceSelection);
            sw.Stop();
            Console.WriteLine(String.Format("InitControlArea4ProductDeviceType is spent {0} ms",sw.ElapsedMilliseconds));

            if(newProductDeviceFlag == ProductDeviceTypes.None)
            {
                // Posted rather than called, so Loaded finishes first. The dialog closes the
                // window once the user confirms it.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => { ShowNotificationMessageBox4FanHubDeviceNotFound(); }));
            }
            
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            //unregister the system event handlers, which are static and would keep the window alive
            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

            //release resource
            if (m_cultureManager != null)
            {
                m_cultureManager.Dispose();
            }

            //release resource
            if (m_themeManager != null)
            {
                m_themeManager.Dispose();
            }

            // Each reader is disposed before the list is cleared, so their EnableChanged
            // subscriptions do not outlive the window.
            if (m_fanHubFirmwareControlStatusReaders != null)
            {
                for (int i = 0; i < m_fanHubFirmwareControlStatusReaders.Count; i++)
                {
                    m_fanHubFirmwareControlStatusReaders[i].Dispose();
                }

                if (m_fanHubFirmwareControlStatusReaders.Count > 0)
                {
                    m_fanHubFirmwareControlStatusReaders.Clear();
                }
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            System.Console.WriteLine("SystemEvents_PowerModeChanged: enter");
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Suspend:
                    System.Console.WriteLine("\tPowerModes.Suspend");

                    // Closing on suspend is the only action taken on a power event; resume and
                    // status changes are only logged.
                    this.Close();
                    return;
                // Summary:
                //     Windows is resuming from a suspended state.
                case Microsoft.Win32.PowerModes.Resume:
                    System.Console.WriteLine("\tPowerModes.Resume");
                    return;
                // Summary:
                //     The power mode status of the system is changing. For example, this mode is sent
                //     when the system changes power mode from AC to battery.
                case Microsoft.Win32.PowerModes.StatusChange:
                    System.Console.WriteLine("\tPowerModes.StatusChange");
                    return;
            }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            if (m_fanHubAdvancedUserControl == null)
            {
                return;
            }

            // Runs on any user preference change, not only regional ones, and does nothing until
            // the Advanced page has been created. The page then picks up the metric flag of the
            // current culture.
            m_fanHubAdvancedUserControl.IsMetric = CheckMetricSystemForCountry();
        }

        private void titleBarNavigationMenuBar_MenuItemClick(object sender, RoutedEventArgs e)
        {
            NavigationMenuBarMenuItemClickRoutedEventArgs mbMenuBarMenuItemClickRoutedEventArgs = null;

            mbMenuBarMenuItemClickRoutedEventArgs = e as NavigationMenuBarMenuItemClickRoutedEventArgs;
            if (mbMenuBarMenuItemClickRoutedEventArgs == null)
            {
                return;
            }

            // Loads the clicked page for the device currently selected in the panel. The
            // orientation change below runs whether or not the page loaded.
            LoadUserControl(mbMenuBarMenuItemClickRoutedEventArgs.NewType, (int)ucProductDevicePanel.Selection.SequenceID);
            ChangeProductDevicePanelWidth(ucProductDevicePanel.Selection.Type, mbMenuBarMenuItemClickRoutedEventArgs.NewType);
        }

        /// <summary>
        /// Only when the menu bar shows a FanHub product does Home switch the Advanced or
        /// HardwareMonitor page back to Easy. An Easy or other selection is left unchanged, and
        /// senders that are not Buttons are ignored.
        /// </summary>
        private void commandHomeButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender is Button) == false)
            {
                return;
            }

            //only apply on ProductDeviceType.FanHub
            if (titleBarNavigationMenuBar.Product == ProductDeviceTypes.FanHub)
            {
                //check current selection
                NavigationMenuBarItemTypes currentNavigationMenuBarItemType = titleBarNavigationMenuBar.Selection;
                if ((currentNavigationMenuBarItemType == NavigationMenuBarItemTypes.Advanced) || (currentNavigationMenuBarItemType == NavigationMenuBarItemTypes.HardwareMonitor))
                {
                    titleBarNavigationMenuBar.Selection = NavigationMenuBarItemTypes.Easy;
                }
            }
        }

        private void ucProductDevicePanel_Click(object sender, RoutedEventArgs e)
        {
            ProductDeviceTypeClickRoutedEventArgs productDeviceTypeClickRoutedEventArgs = null;

            int currentDeviceSequenceID = 0;

            FanHubDeviceInfo hubDeviceInfo = null;

            if ((sender is ProductDevicePanel) == false)
            {
                return;
            }

            productDeviceTypeClickRoutedEventArgs = e as ProductDeviceTypeClickRoutedEventArgs;
            if (productDeviceTypeClickRoutedEventArgs == null)
            {
                return;
            }

            // The panel's uint sequence ID becomes the index into m_fanControlHubDevices for the
            // calibration check below.
            currentDeviceSequenceID = System.Convert.ToInt32(productDeviceTypeClickRoutedEventArgs.NewDeviceInfo.SequenceID);

            ProductDeviceTypes newProductType = productDeviceTypeClickRoutedEventArgs.NewDeviceInfo.Type;
            switch (newProductType)
            {
                default:
                    return;
                // A Motherboard click is accepted but causes no page load; any other unknown type
                // returns at once.
                case ProductDeviceTypes.Motherboard:
                    break;
                case ProductDeviceTypes.FanHub:
                    {
                        // The page is loaded with the menu bar's current selection. The
                        // calibration check below runs only if that load succeeded and the index
                        // is still inside the hub list.
                        if (InitMainPageContainerGrid4FanHub(productDeviceTypeClickRoutedEventArgs.NewDeviceInfo, titleBarNavigationMenuBar.Selection))
                        {
                            if ((m_fanControlHubDevices != null) && (currentDeviceSequenceID < m_fanControlHubDevices.Count))
                            {

                                FanHubDeviceInfoConverter.To(productDeviceTypeClickRoutedEventArgs.NewDeviceInfo.SequenceID,
                                                             m_fanControlHubDevices[currentDeviceSequenceID].Vendor,
                                                             m_fanControlHubDevices[currentDeviceSequenceID].ProductID,
                                                             (uint)m_fanControlHubDevices[currentDeviceSequenceID].FanControlCount,
                                                             (uint)m_fanControlHubDevices[currentDeviceSequenceID].TemperatureInCount,
                                                             ref hubDeviceInfo);

                                if (hubDeviceInfo != null)
                                {
                                    FanHubSpeedDataRegistry myCalibrationDataRegistry = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName,
                                                                                                                    FanHubDeviceInfoConverter.DeviceName,
                                                                                                                    hubDeviceInfo);

                                    // When no stored speed calibration data exists for the hub,
                                    // the calibration dialog opens automatically over the page
                                    // just loaded.
                                    if (myCalibrationDataRegistry.IsAnyExist() == false)
                                    {
                                        ShowFanHubCalibrationSetupDialog(productDeviceTypeClickRoutedEventArgs.NewDeviceInfo.SequenceID);
                                    }

                                    // The registry object is disposed whether or not the dialog
                                    // was shown. The dialog is asynchronous, so this runs without
                                    // waiting for it to close.
                                    myCalibrationDataRegistry.Dispose();
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebuilds the list of firmware control-status readers, one per hub whose device info
        /// converts to a non-null value. Each reader's DeviceInfo carries the hub's sequence ID,
        /// which FanHubFirmwareControlStatus_EnableChanged compares with the panel selection. With
        /// no hubs, the method returns before touching the list.
        /// </summary>
        private bool InitFanHubFirmwareControlStatus()
        {
            bool blResult = false;

            FanHubDeviceInfo fanHubDeviceInfo = null;

            if ((m_fanControlHubDevices == null) ||
                (m_fanControlHubDevices.Count == 0))
            {
                return blResult;
            }

            if (m_fanHubFirmwareControlStatusReaders == null)
            {
                m_fanHubFirmwareControlStatusReaders = new List<FanHubFirmwareControlStatus>();
            }
            if (m_fanHubFirmwareControlStatusReaders.Count > 0)
            {
                m_fanHubFirmwareControlStatusReaders.Clear();
            }

            for (int i = 0; i < m_fanControlHubDevices.Count; i++)
            {
                FanHubFirmwareControlStatus myRegistry = null;

                FanHubDeviceInfoConverter.To((uint)i,
                    m_fanControlHubDevices[i].Vendor,
                    m_fanControlHubDevices[i].ProductID,
                    (uint)m_fanControlHubDevices[i].FanControlCount,
                    (uint)m_fanControlHubDevices[i].TemperatureInCount,
                    ref fanHubDeviceInfo);

                if (fanHubDeviceInfo != null)
                {
                    //Create registry reader for monitoring enable changed event from firmware
                    myRegistry = new FanHubFirmwareControlStatus(FanHubDeviceInfoConverter.ProductName,
                                                                 FanHubDeviceInfoConverter.DeviceName,
                                                                 fanHubDeviceInfo, true);
                    // Every reader shares one handler. The handler identifies the hub by the
                    // sender's DeviceInfo.SequenceID, not by its position in this list.
                    myRegistry.EnableChanged += FanHubFirmwareControlStatus_EnableChanged;

                    m_fanHubFirmwareControlStatusReaders.Add(myRegistry);
                }
            }

            return blResult;
        }

        /// <summary>
        /// Reacts only to the hub currently shown: the selection must be a FanHub with the same
        /// sequence ID as the reporting reader. For example, if hub 1 changes while hub 0 is
        /// selected, nothing happens. Otherwise the page area is enabled or disabled to match the
        /// new firmware flag, and the menus are always enabled.
        /// </summary>
        private void FanHubFirmwareControlStatus_EnableChanged(object sender, FanHubFirmwareControlEnableChangedEventArgs e)
        {
            FanHubFirmwareControlStatus fanHubFirmwareControlStatus = null;
            bool bEnableMainPageContainerGrid = false;

            fanHubFirmwareControlStatus = sender as FanHubFirmwareControlStatus;
            if (fanHubFirmwareControlStatus == null)
            {
                return;
            }


            if (ucProductDevicePanel.Selection.Type != ProductDeviceTypes.FanHub)
            {
                return;
            }

            if (ucProductDevicePanel.Selection.SequenceID != fanHubFirmwareControlStatus.DeviceInfo.SequenceID)
            {
                return;
            }

            // The flag is copied into a local before the post, so the queued action uses the value
            // from this event even if another event arrives first.
            bEnableMainPageContainerGrid = e.NewEnableFirmwareControlFlag;

            // BeginInvoke runs the UI change on the application dispatcher's thread, whichever
            // thread raised the event.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                EnableControlArea(true, bEnableMainPageContainerGrid);
            }));
        }

        /// <summary>
        /// Opens the calibration dialog for one hub as a MahApps metro dialog inside this window.
        /// Because the method is async void, callers continue at once. Unloaded refreshes the Easy
        /// page once the dialog leaves the tree, and OperationCompleted hides the dialog. The
        /// method returns without showing anything if the host window is not a MetroWindow, there
        /// are no hubs or the index is out of range.
        /// </summary>
        private async void ShowFanHubCalibrationSetupDialog(uint targetDeviceSequenceID)
        {
            FanCalibrationSetupDialog fanCalibrationSetupDialog = null;
            int deviceSequenceID = 0;

            MetroWindow self;
            if ((self = Window.GetWindow(this) as MetroWindow) == null)
            {
                return;
            }

            // Sets the window's dialog colour scheme to Accented before the device checks. This
            // applies to later metro dialogs in the window too, not only this one.
            self.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;

            if (m_fanControlHubDevices == null)
            {
                return;
            }
            deviceSequenceID = System.Convert.ToInt32(targetDeviceSequenceID);
            if (deviceSequenceID >= m_fanControlHubDevices.Count)
            {
                return;
            }

            fanCalibrationSetupDialog = new FanCalibrationSetupDialog(self);
            fanCalibrationSetupDialog.InitializeConfig(ProductDeviceTypes.FanHub, m_fanControlHubDevices[deviceSequenceID], targetDeviceSequenceID);

            // Handlers are attached to a new dialog instance on each call, so each handler runs
            // once for this dialog.
            fanCalibrationSetupDialog.Unloaded += new RoutedEventHandler(FanHubCalibrationSetupDialog_Unloaded);

            fanCalibrationSetupDialog.OperationCompleted += new RoutedEventHandler(FanCalibrationSetupDialog_OperationCompleted);

            await DialogManager.ShowMetroDialogAsync(self, fanCalibrationSetupDialog);
        }

        private void FanHubCalibrationSetupDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            FanHubEasyUserControl fanHubEasyUserControl = null;

            // Only the Easy page is refreshed after calibration. When the grid is empty or shows
            // another page, nothing happens, and that page picks up new data on its next
            // initialization.
            if (mainPageContainerGrid.Children.Count == 0)
            {
                return;
            }

            //EasyUserControl append on mainPageContainerGrid
            fanHubEasyUserControl = mainPageContainerGrid.Children[0] as FanHubEasyUserControl;
            if (fanHubEasyUserControl == null)
            {
                return;
            }

            //Reset the GrideView of Fan profile panel
            fanHubEasyUserControl.Refresh();
        }

        private void FanCalibrationSetupDialog_OperationCompleted(object sender, RoutedEventArgs e)
        {
            FanCalibrationSetupDialog fanCalibrationSetupDialog = null;

            MetroWindow self = null;

            fanCalibrationSetupDialog = sender as FanCalibrationSetupDialog;
            if (fanCalibrationSetupDialog == null)
            {
                return;
            }

            self = Window.GetWindow(this) as MetroWindow;
            if (self == null)
            {
                return;
            }

            // The hide is started without awaiting; this handler returns before the dialog
            // animation finishes.
            DialogManager.HideMetroDialogAsync(self, fanCalibrationSetupDialog);
        }

        private bool CheckMetricSystemForCountry()
        {
            // Uses the region of the current culture's LCID. For example, en-US gives false and
            // de-DE gives true. RegionInfo needs a specific culture: a neutral one makes this
            // constructor throw, which the Advanced page loader's catch turns into a failed load.
            return new RegionInfo(CultureInfo.CurrentCulture.LCID).IsMetric;
        }

        /// <summary>
        /// Makes sure the sensor helper process is running. The path is built from the working
        /// directory. The method returns false only when the executable file is missing, and true
        /// when the process already exists or has just been started. The result is true even if the
        /// process exits after starting.
        /// </summary>
        public bool RunSmartFanSensordExe()
        {
            bool bRetVal = false;

            AppProcess processRunner = null;

            String strPathFile = Path.Combine(WorkingDirectory.GetCurrentDirectory(), "SmartFanSensord.exe");


            if (File.Exists(strPathFile) == false)
            {
                return bRetVal;
            }

            processRunner = new AppProcess(strPathFile);
            if (processRunner.IsProcessExist())
            {
                bRetVal = true;
                return bRetVal;
            }
            else
            {
                processRunner.Start();
                // Waits 3000 ms on the calling thread after starting the process. Called from the
                // constructor, this delays the window by that long.
                Thread.Sleep(3000);
                bRetVal = true;

                return bRetVal;
            }
        }

        #region  Notification dialog
        private async void ShowNotificationMessageBox4FanHubDeviceNotFound()
        {
            String strNodeName = "FanHubDeviceNotFound";
            String strMessage = String.Empty;

            String strDefaultMessage =
               "SELTEVIA RGB FAN COMMANDER not installed. Please follow the instructions on the manual to install device properly. ";

            RetrieveText4MultiLanguage(MessageType.Notification, strNodeName, out strMessage);
            // Falls back to the built-in text when the lookup returns nothing, only whitespace, or
            // the node name itself compared case-insensitively. For example, a lookup that echoes
            // "FanHubDeviceNotFound" shows the default message.
            if (String.IsNullOrEmpty(strMessage) ||
                String.IsNullOrWhiteSpace(strMessage) ||
                (String.Compare(strMessage, strNodeName, true, CultureInfo.InvariantCulture) == 0))
            {
                strMessage = strDefaultMessage;
            }

            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Ok",
                AnimateShow = true,
                AnimateHide = false

            };
            await DialogManager.ShowMessageAsync(this, "", strMessage, MessageDialogStyle.Affirmative, mySettings);
            // Runs only after the user confirms the dialog. With no hub detected, the window
            // closes after confirmation.
            Close();
        }

        /// <summary>
        /// Shows a plain message with a single Ok button; unlike the device-not-found dialog, it
        /// leaves the window open.
        /// </summary>
        private async void ShowNotificationMessageBox(String title, String message)
        {
            MetroDialogSettings mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Ok",
                AnimateShow = true,
                AnimateHide = false

            };
            await DialogManager.ShowMessageAsync(this, title, message, MessageDialogStyle.Affirmative, mySettings);
        }
        #endregion

        #region Gui skin color

        private void InitAccentColorChangedEventHandler(out GuiAccentColors pAccentColor, out AppThemeTypes pAppTheme, out MotherboardProductTypes pMotherboardProductType)
        {
            pAccentColor = GuiAccentColors.Blue;
            pAppTheme = AppThemeTypes.Unknown;
            pMotherboardProductType = MotherboardProductTypes.Unknown;

            try
            {
                // The theme manager is created once, and the colour- and theme-change handlers
                // are attached only at creation, so repeated calls do not add handlers.
                if (m_themeManager == null)
                {
                    m_themeManager = new GuiSkinInfo();
                    m_themeManager.GuiAccentColorChanged += HandleAccentColorChanged;
                    m_themeManager.GuiAppThemeChanged += HandleGuiAppThemeChanged;
                }

                // Reads all three values from the manager. If any call throws, the catch below
                // replaces all three outputs, including values already read.
                m_themeManager.GetColor(out pAccentColor);
                m_themeManager.GetAppTheme(out pAppTheme);
                m_themeManager.GetMotherboardType(out pMotherboardProductType);
            }
            catch (Exception exception)
            {
                DebugConsole.WriteLine(exception, EventLogEntryType.Error);

                // Fallback on error: Blue and Unknown board type as at the start, but the Light
                // theme instead of Unknown, so ChangeAppTheme still applies a concrete theme.
                pAccentColor = GuiAccentColors.Blue;
                pAppTheme = AppThemeTypes.Light;
                pMotherboardProductType = MotherboardProductTypes.Unknown;
            }
        }

        //[必写] - resource must be initalized
        private void ChangeImageResource(GuiAccentColors newAccentColor)
        {
            // Maps the accent colour to the resource set name, with any unlisted colour treated as
            // Blue. Only the images and resources are applied; the MahApps accent is left alone.
            // ChangeSkin uses the same mapping when it switches the accent.
            String strThemeXamlFileName;

            switch (newAccentColor)
            {
                case GuiAccentColors.Green:
                    strThemeXamlFileName = "Green";
                    break;
                case GuiAccentColors.Orange:
                    strThemeXamlFileName = "Orange";
                    break;
                case GuiAccentColors.Red:
                    strThemeXamlFileName = "Red";
                    break;
                case GuiAccentColors.Blue:
                default:
                    strThemeXamlFileName = "Blue";
                    break;
            }

            Norrano.Resources.EasyTune.ResourcesManager.ApplyResource(Application.Current, strThemeXamlFileName);
        }

        private void ChangeSkin()
        {
            // Resets the skin to Blue. If AccentColor is already Blue, the ChangeSkin call does
            // nothing.
            ChangeSkin(GuiAccentColors.Blue);
            ChangeWindowIcon(GuiAccentColors.Blue);
        }

        /// <summary>
        /// Switches the whole application to a new accent. The method maps the colour to a name and
        /// finds the MahApps accent with that name case-insensitively. It then re-applies the
        /// detected app theme with the new accent, records the colour in AccentColor and applies
        /// the matching image resources. Example: from Blue to Red, "Red" is found, ChangeAppStyle
        /// applies Red with the current theme, AccentColor becomes Red and the "Red" resources
        /// load. Exceptions are logged to the console; AccentColor changes only after the style
        /// change succeeds.
        /// </summary>
        private void ChangeSkin(GuiAccentColors newAccentColor)
        {
            String strThemeXamlFileName = String.Empty;

            GuiAccentColors eAccentColor = GuiAccentColors.Blue;

            //already changed
            if (AccentColor == newAccentColor)
            {
                // An early return when the colour is unchanged. This is what makes repeated change
                // events from the skin manager harmless.
                return;
            }

            eAccentColor = newAccentColor;
            switch (newAccentColor)
            {
                case GuiAccentColors.Green:
                    strThemeXamlFileName = "Green";
                    break;
                case GuiAccentColors.Orange:
                    strThemeXamlFileName = "Orange";
                    break;
                case GuiAccentColors.Red:
                    strThemeXamlFileName = "Red";
                    break;
                case GuiAccentColors.Blue:
                default:
                    strThemeXamlFileName = "Blue";
                    eAccentColor = GuiAccentColors.Blue;
                    break;
            }

            try
            {
                Accent ltAppAccent = null;

                //find the specific color node
                foreach (Accent item in ThemeManager.Accents)
                {
                    // Accent names are compared case-insensitively with the invariant culture, so
                    // "red" and "Red" match alike.
                    if (String.Compare(item.Name, strThemeXamlFileName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        ltAppAccent = item;
                        break;
                    }
                }

                //already changed
                if (String.Compare(AccentColor.ToString(), ltAppAccent.Name, true, CultureInfo.InvariantCulture) == 0)
                {
                    // A second equality check, by name: it compares the current AccentColor's enum
                    // name with the accent that was found.
                    return;
                }

                // DetectAppStyle returns the current theme and accent. Only the theme (Item1) is
                // reused, so a colour change does not switch between light and dark.
                Tuple<AppTheme, Accent> appStyle = ThemeManager.DetectAppStyle(Application.Current);
                Accent accent = ThemeManager.GetAccent(strThemeXamlFileName);
                ThemeManager.ChangeAppStyle(Application.Current, accent, appStyle.Item1);

                // Updating AccentColor also updates the bound hardware-monitor panel through its
                // two-way binding.
                AccentColor = eAccentColor;

                Norrano.Resources.EasyTune.ResourcesManager.ApplyResource(Application.Current, strThemeXamlFileName);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        private void ChangeWindowIcon(GuiAccentColors newAccentColor)
        {
        }

        private void ChangeUserControl(GuiAccentColors newAccentColor)
        {
        }

        private void ChangeUserControl(AppThemeTypes newAppThemeType)
        {
        }

        private void ChangeUserControl(String newLanguageCode)
        {
        }

        private void ChangeAppTheme(AppThemeTypes newAppTheme)
        {
            if (AppTheme == newAppTheme)
            {
                return;
            }

            try
            {
                // The enum member name is used as the MahApps theme name; for example, Light is
                // looked up as "Light".
                String strTargetAppThemeText = newAppTheme.ToString();
                if (String.IsNullOrEmpty(strTargetAppThemeText) ||
                    String.IsNullOrWhiteSpace(strTargetAppThemeText))
                {
                    return;
                }

                // AppTheme is recorded before the library calls, so a later request for the same
                // theme returns early even if this one threw.
                AppTheme = newAppTheme;

                Tuple<AppTheme, Accent> appStyle = ThemeManager.DetectAppStyle(Application.Current);
                AppTheme theme = ThemeManager.GetAppTheme(strTargetAppThemeText);

                // Keeps the current accent (Item2) and replaces only the theme.
                ThemeManager.ChangeAppStyle(Application.Current, appStyle.Item2, theme);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Receives accent changes from the skin manager and replays them on the dispatcher. The
        /// equality check runs inside the queued action against AccentColor at that moment. Two
        /// queued events for the same colour therefore apply it once, and the second returns early.
        /// The three steps run in order: skin, icon, user control.
        /// </summary>
        void HandleAccentColorChanged(object sender, GuiAccentColorChangedEventArgs e)
        {
            GuiAccentColors newAccentColor = GuiAccentColors.Blue;
            newAccentColor = e.AccentColor;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                try
                {
                    if (AccentColor == newAccentColor)
                    {
                        return;
                    }

                    // Invoke is synchronous, so ChangeSkin finishes, including its AccentColor
                    // update, before the next call starts.
                    Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeSkin), new object[] { newAccentColor });

                    Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeWindowIcon), new object[] { newAccentColor });

                    Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeUserControl), new object[] { newAccentColor });
                }
                catch (Exception ex)
                {
                    DebugConsole.WriteLine(ex, EventLogEntryType.Error);
                }
            }));
        }

        /// <summary>
        /// Theme counterpart of HandleAccentColorChanged. The value is captured when the event
        /// arrives, compared with AppTheme when the queued action runs, and then ChangeAppTheme and
        /// ChangeUserControl run in that order.
        /// </summary>
        void HandleGuiAppThemeChanged(object sender, GuiAppThemeChangedEventArgs e)
        {
            AppThemeTypes newAppTheme = AppThemeTypes.Light;
            newAppTheme = e.AppTheme;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                try
                {
                    if (AppTheme == newAppTheme)
                    {
                        return;
                    }

                    Dispatcher.Invoke(new AppThemeChangedEventHandler(ChangeAppTheme), new object[] { newAppTheme });
                    Dispatcher.Invoke(new AppThemeChangedEventHandler(ChangeUserControl), new object[] { newAppTheme });
                }
                catch (Exception ex)
                {
                    DebugConsole.WriteLine(ex, EventLogEntryType.Error);
                }
            }));
        }

        #endregion

        #region Theme-related Methods

        /// <summary>
        /// The glow brush is set only for an Unknown board type. The same brush is used for both
        /// the active and inactive window glow, so focus changes do not alter the border colour.
        /// </summary>
        void ChangeAppGlowBrush(MotherboardProductTypes newMotherboardProductType)
        {
            Brush lbrush = null;

            if (newMotherboardProductType == MotherboardProductTypes.Unknown)
            {
                //update main project window glow brush color
                lbrush = AppColorThemeFinder.FindWindowGlowBrush(this, newMotherboardProductType, true);

                GlowBrush = lbrush;
                NonActiveGlowBrush = lbrush;
            }
        }
        #endregion

        #region Multi-Language Functions
        /// <summary>
        /// Runs once: a non-null m_cultureManager means the language system is already set up. The
        /// manager is created and subscribed to language changes here. Resources are loaded only
        /// for languages other than "eng" (compared case-insensitively); English keeps the XAML
        /// text. Any exception is swallowed, which leaves the window in its default language.
        /// </summary>
        void InitLanguageResource()
        {
            String strActiveLanguage = String.Empty;

            if (m_cultureManager != null)
            {
                return;
            }

            try
            {
                //MultiLanguage object
                m_cultureManager = new MultiLanguagePath();

                //register language changed event handler
                m_cultureManager.MultiLanguageChanged += HandleMultiLanguageChanged;

                //retrieve language type
                m_cultureManager.GetLanguage(out strActiveLanguage);
                if (String.Compare(strActiveLanguage, "eng", true, CultureInfo.InvariantCulture) == 0)
                {
                    return;
                }

                LoadLanguageResource();
            }
            catch
            {
            }
        }

        void LoadLanguageResource()
        {
            String strLanguageCode = String.Empty;
            // A new resource loader is created on every call and bound to the
            // "languageXmlDataProvider" resource key of this window, together with the shared
            // language file.
            MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this, "languageXmlDataProvider", STR_LANGUAGE_FILE_NAME);

            //getting property object from specified xml file
            m_cultureManager.GetLanguage(out strLanguageCode);
            //load resource         
            multiLanguageResource.LoadResource(strLanguageCode, true);
        }

        void HandleMultiLanguageChanged(object sender, MultiLanguageChangedEventArgs e)
        {
            try
            {
                // Text reload and flow-direction update are posted to the dispatcher in this
                // order. The flow direction then reads the language after the new resources are in
                // place.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    LoadLanguageResource();

                    HandleLanguageChanged4DisplayFeatureFrame();
                }));

                // Unlike the posted reload above, this call is synchronous; it receives the new
                // language code straight from the event.
                Dispatcher.Invoke(new AppLanguageChangedEventHandler(ChangeUserControl), new Object[] { e.LanguageCode });
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(ex, EventLogEntryType.Error);
            }
        }
        #endregion


        //retrieve string by node name from XML file
        void RetrieveText4MultiLanguage(MessageType messageType, String textNodeName, out String pDisplayText)
        {
            // Blank node names and lookup errors both yield an empty string rather than an
            // exception. Callers such as ShowNotificationMessageBox4FanHubDeviceNotFound must
            // supply their own fallback text.
            if (String.IsNullOrEmpty(textNodeName) || String.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = String.Empty;
                return;
            }

            pDisplayText = String.Empty;
            try
            {
                //getting property object from specified xml file
                MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this, "languageXmlDataProvider", STR_LANGUAGE_FILE_NAME);
                // A new resource reader over the shared language file is created for each lookup,
                // so text always comes from the currently loaded file.
                multiLanguageResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                pDisplayText = String.Empty;
            }
        }

        private void HandleLanguageChanged4DisplayFeatureFrame()
        {
            String strActiveLanguage = String.Empty;

            // Reads the language currently set in the culture manager. A blank value leaves the
            // displayed page unchanged.
            m_cultureManager.GetLanguage(out strActiveLanguage);
            if (String.IsNullOrEmpty(strActiveLanguage) || String.IsNullOrWhiteSpace(strActiveLanguage))
            {
                return;
            }

            HandleLanguageChanged4DisplayFeatureFrame(strActiveLanguage);
        }

        /// <summary>
        /// Updates only the page now in the grid. Cached pages not on display keep their old
        /// direction until LoadUserControl shows them again and reapplies it. Nothing changes if
        /// the grid is empty, the language is blank or unsupported, or the child is not a
        /// UserControl.
        /// </summary>
        private void HandleLanguageChanged4DisplayFeatureFrame(String languageAbbreviation)
        {
            UserControl myUserControl = null;

            FlowDirection ltFlowDirection = FlowDirection.LeftToRight;

            if (mainPageContainerGrid.Children.Count == 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(languageAbbreviation) || String.IsNullOrWhiteSpace(languageAbbreviation))
            {
                return;
            }

            if (m_cultureManager.IsSupport(languageAbbreviation) == false)
            {
                return;
            }

            myUserControl = mainPageContainerGrid.Children[0] as UserControl;
            if (myUserControl == null)
            {
                return;
            }


            // Example: a right-to-left language gives RightToLeft, and any other supported
            // language gives LeftToRight. The property is written only when the value differs.
            ltFlowDirection = m_cultureManager.IsFlowDirectionRightToLeft(languageAbbreviation) == true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (myUserControl.FlowDirection != ltFlowDirection)
            {
                myUserControl.FlowDirection = ltFlowDirection;
            }

        }
    }
}
