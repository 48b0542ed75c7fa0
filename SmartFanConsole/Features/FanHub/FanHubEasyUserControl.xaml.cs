/*
 * A WPF control that shows and changes the basic fan mode of one fan hub. Initialize must run
 * first, because every later step builds a FanHubDeviceInfo from the bound hub through
 * RetrieveDeviceInfo and reads the active group index through RetrieveGroupSelection. On load, on
 * unload and on Refresh, the control reads the stored fan level and shows it on the basic control
 * panel. A mode click writes that mode into the stored profile and reads one curve configuration
 * per fan back. Each configuration is then converted to a FanControlConfig and set on the hub, one
 * fan at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;
using SmartFanConsole.Utilities;


namespace SmartFanConsole.Features.FanHub
{
    /// <summary>
    /// Interaction logic for FanHubEasyUserControl.xaml
    /// </summary>
    public partial class FanHubEasyUserControl : UserControl
    {
        /// <summary>
        /// Hub bound by Initialize. While it is null, the click handler does nothing,
        /// RetrieveDeviceInfo yields null and every mode read reports Unknown.
        /// </summary>
        private IFanControlHubBase m_fanControlHubManager;
        /// <summary>
        /// Supplies per-mode smart profiles and a fixed-RPM profile to the
        /// GenerateSmartFanConfigsTest variants. GenerateSmartFanConfigs goes through
        /// FanHubProfileCreator instead.
        /// </summary>
        private SmartFanMultiCurveConfigProfileModulator m_smartFanProfileCreator;
 
        /// <summary>
        /// Constructor for this view
        /// </summary>
        public FanHubEasyUserControl()
        {
            this.InitializeComponent();         
         
            this.HasLoaded = false;

            // Stays 0 until Initialize stores the real ID, which RetrieveDeviceInfo copies into
            // every descriptor it builds.
            this.DeviceSequenceID = 0;

            this.m_smartFanProfileCreator = new SmartFanMultiCurveConfigProfileModulator();

            // Both handlers re-read the stored mode, so the panel shows the device's mode whenever
            // the control enters or leaves the visual tree.
            this.Loaded += FanHubEasyUserControl_Loaded;
            this.Unloaded += FanHubEasyUserControl_Unloaded;
        }


        public bool HasLoaded { get; protected set; }
        public uint DeviceSequenceID { get; protected set; }



        /// <summary>
        /// The sequence ID is stored even when the device is null. In that case the method returns
        /// false and any hub bound earlier stays bound. An already initialized hub is not
        /// initialized again; otherwise the hub's own Initialize result is returned.
        /// </summary>
        public bool Initialize(uint newDeviceSequenceID, IFanControlHubBase targetFanControlHubDevice)
        {
            bool bRet = false;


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


            return bRet;
        }


        /// <summary>
        /// Queues the read on the application dispatcher, so the panel is updated later on the UI
        /// thread and not before Refresh returns.
        /// </summary>
        public void Refresh()
        {
            SmartFanBasicModes fanMode = SmartFanBasicModes.Unknown;

            App.Current.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action
                    (
                    delegate()
                    {
                        RetrieveMode(out fanMode);

                        this.ucSmartFanBasicControlPanel.Mode = fanMode;
                    }
                    ));
        }

        /// <summary>
        /// HasLoaded turns true on the first load only, but the mode is read on every load. A
        /// failed read shows Unknown, because RetrieveMode sets its out value before any check.
        /// </summary>
        private void FanHubEasyUserControl_Loaded(object sender, RoutedEventArgs e)
        {           
            SmartFanBasicModes fanMode = SmartFanBasicModes.Unknown;

            if (!this.HasLoaded)
            {
                this.HasLoaded = true;
            }

            RetrieveMode(out fanMode);

            this.ucSmartFanBasicControlPanel.Mode = fanMode;
        }

        private void FanHubEasyUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SmartFanBasicModes fanMode = SmartFanBasicModes.Unknown;

            RetrieveMode(out fanMode);

            this.ucSmartFanBasicControlPanel.Mode = fanMode;
        }

        /// <summary>
        /// Only Standard, Turbo, Silent and Full produce configurations. Any other mode falls
        /// through the switch and nothing is sent. One configuration is requested per fan reported
        /// by the hub.
        /// </summary>
        private void ucSmartFanBasicControlPanel_Click(object sender, SmartFanBasicModeClickEventArgs e)
        {
            List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs = null;


            if (this.m_fanControlHubManager == null)
            {
                return;
            }

      
            switch (e.NewMode)
            {
                case SmartFanBasicModes.Standard:
                case SmartFanBasicModes.Turbo:
                case SmartFanBasicModes.Silent:
                case SmartFanBasicModes.Full:
                    {
                        newSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();
                        // Configurations reach the fans only when generation succeeds; a failed
                        // profile write or read leaves the fans as they were.
                        if (GenerateSmartFanConfigs(this.m_fanControlHubManager.FanControlCount, e.NewMode, ref newSmartFanMultiCurveConfigs))
                        {
                            SetupFanControl(newSmartFanMultiCurveConfigs);
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Order matters here. FanHubProfileCreator.Write stores the mode first, and only after
        /// that does FanHubProfileRegisterCurrent read each fan's current curve, so the values read
        /// follow from the new mode. The method returns false on a null list, a zero count, missing
        /// device info, a failed group read, a failed write or an exception. The list is cleared
        /// before the count check, so an exception in the middle of the loop leaves it partly
        /// filled.
        /// </summary>
        private bool GenerateSmartFanConfigs(int sourceFanControlCount, SmartFanBasicModes newSmartFanBasicMode
           , ref List<SmartFanMultiCurveConfig> pNewSmartFanMultiCurveConfigs)
        {
            bool bRet = false;
            
            int nSourceFanControlCount = 0;
            uint selectedGroupIndex = 0;
            FanHubDeviceInfo newDeviceInfo = null;
            FanHubProfileCreator newFanHubProfileCreator = null;
            FanHubProfileRegisterCurrent newFanHubProfileRegisterCurrent = null;

            if (pNewSmartFanMultiCurveConfigs == null)
            {
                return bRet;
            }

            if (pNewSmartFanMultiCurveConfigs.Count > 0)
            {
                pNewSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceFanControlCount == 0)
            {
                return bRet;
            }


            nSourceFanControlCount = sourceFanControlCount;

            RetrieveDeviceInfo(out newDeviceInfo);
            if (newDeviceInfo == null)
            {
                return bRet; 
            }

            
            // The group index tells both the creator and the register which profile group to
            // address; a failed read stops the method before anything is written.
            bRet = RetrieveGroupSelection(newDeviceInfo, out selectedGroupIndex);
            if (!bRet)
            {
                return bRet; 
            }


            try
            {
                newFanHubProfileCreator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName
                    , FanHubDeviceInfoConverter.DeviceName
                    , newDeviceInfo
                    , selectedGroupIndex);

                bRet = newFanHubProfileCreator.Write(newSmartFanBasicMode);
                if (!bRet)
                {
                    return bRet;
                }


                newFanHubProfileRegisterCurrent = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName
                    , FanHubDeviceInfoConverter.DeviceName
                    , newDeviceInfo
                    , selectedGroupIndex
                    , false);

                // Example: a 3-fan hub reads indices 0, 1 and 2 in order, so each list position
                // equals the fan index that SetupFanControl later uses.
                for (int nFanIndex = 0; nFanIndex < nSourceFanControlCount; nFanIndex++)
                {
                    var newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                    newFanHubProfileRegisterCurrent.Read(nFanIndex, ref newSmartFanMultiCurveConfig);

                    pNewSmartFanMultiCurveConfigs.Add(newSmartFanMultiCurveConfig);
                }

                // Any positive count gives true; a negative source count skips the loop and yields
                // false.
                bRet = (pNewSmartFanMultiCurveConfigs.Count > 0);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                bRet = false;
            }
            finally
            {
                // The finally block disposes both objects whether the try ended by a return, by
                // completing or by an exception. An object stays null if its constructor never
                // ran.
                if (newFanHubProfileCreator != null)
                {
                    newFanHubProfileCreator.Dispose();
                }

                if (newFanHubProfileRegisterCurrent != null)
                {
                    newFanHubProfileRegisterCurrent.Dispose();
                }
            }

            return bRet;
        }

        // For testing only
        private bool GenerateSmartFanConfigsTest2(int sourceFanControlCount, SmartFanBasicModes newSmartFanBasicMode
            , ref List<SmartFanMultiCurveConfig> pNewSmartFanMultiCurveConfigs)
        {
            // Reads each fan's current configuration, forces SmartMode and gives the fan its own
            // clone of the modulator's curve for the mode. Unlike GenerateSmartFanConfigs, it does
            // not write the mode to the device profile first.
            bool bRet = false;
            int nSourceFanControlCount = 0;
            FanHubDeviceInfo newDeviceInfo = null;
            FanHubProfileRegisterCurrent newFanHubProfileRegisterCurrent = null;
            SmartFanControlConfig fanSmartModeConfigBase = null;
            uint selectedGroupIndex = 0;


            if (pNewSmartFanMultiCurveConfigs == null)
            {
                return bRet;
            }

            if (pNewSmartFanMultiCurveConfigs.Count > 0)
            {
                pNewSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceFanControlCount == 0)
            {
                return bRet;
            }


            nSourceFanControlCount = sourceFanControlCount;

            RetrieveDeviceInfo(out newDeviceInfo);
            if (newDeviceInfo == null)
            {
                return bRet; 
            }

            
            bRet = RetrieveGroupSelection(newDeviceInfo, out selectedGroupIndex);
            if (!bRet)
            {
                return bRet; 
            }

            // If the modulator has no profile for the mode, the method returns false before the
            // register is opened.
            this.m_smartFanProfileCreator.GetProfile(newSmartFanBasicMode, false, out fanSmartModeConfigBase);
            if (fanSmartModeConfigBase == null)
            {
                return bRet;
            }


            try
            {
                newFanHubProfileRegisterCurrent = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName
                    , FanHubDeviceInfoConverter.DeviceName
                    , newDeviceInfo
                    , selectedGroupIndex
                    , false);

                for (int nFanIndex = 0; nFanIndex < nSourceFanControlCount; nFanIndex++)
                {
                    var newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                    newFanHubProfileRegisterCurrent.Read(nFanIndex, ref newSmartFanMultiCurveConfig);

                    newSmartFanMultiCurveConfig.Mode = FanConfigMode.SmartMode;
                    newSmartFanMultiCurveConfig.SmartModeConfig = (SmartFanControlConfig)fanSmartModeConfigBase.Clone();

                    pNewSmartFanMultiCurveConfigs.Add(newSmartFanMultiCurveConfig);
                }

                bRet = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                if (newFanHubProfileRegisterCurrent != null)
                {
                    newFanHubProfileRegisterCurrent.Dispose();
                }
            }

            return bRet;
        }

        // For testing only....
        private bool GenerateSmartFanConfigsTest(int sourceFanControlCount, SmartFanBasicModes newSmartFanBasicMode
            , ref List<SmartFanMultiCurveConfig> pNewSmartFanMultiCurveConfigs)
        {
            // Builds the configurations entirely in memory and never reads the device. Each fan
            // gets an indexed title, FanHub temperature input 0, and clones of the fixed-RPM
            // profile and the smart profile for the mode.
            bool bRet = false;
            SmartFanControlConfig fanSmartModeConfigBase = null;
            SmartFanControlConfig fanFixedModeConfigBase = null;
            int nSourceFanControlCount = 0;


            if (pNewSmartFanMultiCurveConfigs == null)
            {
                return bRet;
            }

            if (pNewSmartFanMultiCurveConfigs.Count > 0)
            {
                pNewSmartFanMultiCurveConfigs.Clear();
            }

            if (sourceFanControlCount == 0)
            {
                return bRet;
            }

            nSourceFanControlCount = sourceFanControlCount;

            this.m_smartFanProfileCreator.GetProfile(newSmartFanBasicMode, false, out fanSmartModeConfigBase);
            this.m_smartFanProfileCreator.GetRPMFixedModeProfile(out fanFixedModeConfigBase);

            for (int nFanIndex = 0; nFanIndex < nSourceFanControlCount; nFanIndex++)
            {
                var newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();

                // Example: index 0 gives "Fan 0" and index 2 gives "Fan 2".
                newSmartFanMultiCurveConfig.Title = string.Format("Fan {0}", nFanIndex);

                newSmartFanMultiCurveConfig.TemperatureInputSelection = SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(ProductDeviceTypes.FanHub, 0);

                newSmartFanMultiCurveConfig.FixedModeConfig = (SmartFanControlConfig)fanFixedModeConfigBase.Clone();
                newSmartFanMultiCurveConfig.SmartModeConfig = (SmartFanControlConfig)fanSmartModeConfigBase.Clone();

                pNewSmartFanMultiCurveConfigs.Add(newSmartFanMultiCurveConfig);
            }

            bRet = true;

            return bRet;
        }

        /// <summary>
        /// Writes each configuration at the fan index equal to its list position. A failed write
        /// does not stop the loop: the remaining fans are still written, and the result is false if
        /// any write failed.
        /// </summary>
        private bool SaveSmartFanConfigs(SmartFanBasicModes newSmartFanBasicMode
            , List<SmartFanMultiCurveConfig> pNewSmartFanMultiCurveConfigs)
        {
            bool bRet = true;
            
            bool bExistOperationFail = false;
            FanHubDeviceInfo newDeviceInfo = null;
            FanHubProfileRegisterCurrent newFanHubProfileRegisterCurrent = null;
            uint selectedGroupIndex = 0;


            RetrieveDeviceInfo(out newDeviceInfo);
            if (newDeviceInfo == null)
            {
                return bRet; 
            }

            
            bRet = RetrieveGroupSelection(newDeviceInfo, out selectedGroupIndex);
            if (!bRet)
            {
                return bRet; 
            }


            try
            {
                newFanHubProfileRegisterCurrent = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName
                    , FanHubDeviceInfoConverter.DeviceName
                    , newDeviceInfo
                    , selectedGroupIndex
                    , false);

                for (int nFanIndex = 0; nFanIndex < pNewSmartFanMultiCurveConfigs.Count; nFanIndex++)
                {
                    bRet = newFanHubProfileRegisterCurrent.Write(nFanIndex, pNewSmartFanMultiCurveConfigs[nFanIndex]);
                    if (!bRet)
                    {
                        bExistOperationFail = true;
                    }
                }

                bRet = (!bExistOperationFail);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                if (newFanHubProfileRegisterCurrent != null)
                {
                    newFanHubProfileRegisterCurrent.Dispose();
                }
            }

            return bRet;
        }

        /// <summary>
        /// The out value stays Unknown unless both the device info and the group index are
        /// available. The return value is the result of the group read; the level is used as Read
        /// leaves it.
        /// </summary>
        private bool RetrieveMode(out SmartFanBasicModes pCurrentMode)
        {
            bool bRet = false;
            uint selectedGroupIndex = 0;
            SmartFanLevels currentFanLevel = SmartFanLevels.Unknown;
            FanHubDeviceInfo newDeviceInfo = null;


            pCurrentMode = SmartFanBasicModes.Unknown;


            RetrieveDeviceInfo(out newDeviceInfo);
            if (newDeviceInfo == null)
            {
                return bRet; 
            }

            
            bRet = RetrieveGroupSelection(newDeviceInfo, out selectedGroupIndex);
            if (!bRet)
            {
                return bRet; 
            }


            var newFanHubProfileCreator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName
              , FanHubDeviceInfoConverter.DeviceName
              , newDeviceInfo
              , selectedGroupIndex);

            newFanHubProfileCreator.Read(ref currentFanLevel);
            newFanHubProfileCreator.Dispose();

            // The cast maps by underlying number, so each SmartFanLevels value must share its
            // number with the matching SmartFanBasicModes member.
            pCurrentMode = (SmartFanBasicModes)currentFanLevel;

            return bRet;
        }

        /// <summary>
        /// Converts only each entry's smart-mode curve and its temperature input. An entry whose
        /// conversion fails is skipped and does not change the result. The first failed Set stops
        /// the loop and returns false.
        /// </summary>
        private bool SetupFanControl(List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs)
        {
            bool bRet = false;
            int nWorkingFanControlCount = 0;

            if (this.m_fanControlHubManager == null)
            {
                return bRet;
            }

            if (this.m_fanControlHubManager.FanControlCount == 0)
            {
                return bRet;
            }

            if (newSmartFanMultiCurveConfigs.Count == 0)
            {
                return bRet;
            }

            // Works on the smaller of the two counts. For example, 3 configurations on a 4-fan hub
            // set fans 0 to 2, and 5 configurations on a 4-fan hub set fans 0 to 3.
            nWorkingFanControlCount = (newSmartFanMultiCurveConfigs.Count < this.m_fanControlHubManager.FanControlCount) ? newSmartFanMultiCurveConfigs.Count : this.m_fanControlHubManager.FanControlCount;

            try
            {
                for (int nFanControlIndex = 0; nFanControlIndex < nWorkingFanControlCount; nFanControlIndex++)
                {
                    var newFanControlConfig = new FanControlConfig();

                    if (HIDDataConverter.To(newSmartFanMultiCurveConfigs[nFanControlIndex].SmartModeConfig, newSmartFanMultiCurveConfigs[nFanControlIndex].TemperatureInputSelection, ref newFanControlConfig))
                    {
                        bRet = this.m_fanControlHubManager.Set(nFanControlIndex, newFanControlConfig);
                        if (!bRet)
                        {
                            break;
                        }

                        // Each successful Set is followed by a 70 ms pause before the next fan is
                        // written.
                        Thread.Sleep(70);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Reads the active group index through a register opened for this device and disposes the
        /// register before returning. The index stays 0 if the read does not change it.
        /// </summary>
        private bool RetrieveGroupSelection(FanHubDeviceInfo sourceDeviceInfo, out uint pCurrentGroupIndex)
        {
            bool bRet = true;
            pCurrentGroupIndex = 0;

            var newFanHubProfileViewSourceGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName
              , FanHubDeviceInfoConverter.DeviceName
              , sourceDeviceInfo);

            bRet = newFanHubProfileViewSourceGroupSelectionRegister.Read(ref pCurrentGroupIndex);
            newFanHubProfileViewSourceGroupSelectionRegister.Dispose();

            return bRet;
        }

        /// <summary>
        /// Builds a fresh descriptor on each call from the bound hub and the stored sequence ID,
        /// and returns null while no hub is bound.
        /// </summary>
        private void RetrieveDeviceInfo(out FanHubDeviceInfo pNewDeviceInfo)
        {
            pNewDeviceInfo = null;

            if (this.m_fanControlHubManager == null)
            {
                return;
            }

            pNewDeviceInfo = new FanHubDeviceInfo();

            pNewDeviceInfo.SequenceID = this.DeviceSequenceID;
            pNewDeviceInfo.VendorID = this.m_fanControlHubManager.Vendor;
            pNewDeviceInfo.ProductID = this.m_fanControlHubManager.ProductID;

            pNewDeviceInfo.FanControlCount = (uint)this.m_fanControlHubManager.FanControlCount;
            pNewDeviceInfo.TemperatureInCount = (uint)this.m_fanControlHubManager.TemperatureInCount;
        }
    }
}
