/*
 * Applies an easy-profile mode to every fan channel of a fan hub on a background thread. DoWork
 * builds a device description from the hub, then reads which profile group is selected. It has a
 * profile creator write the chosen mode into that group and reads back one multi-curve config per
 * channel. Each config is then converted to a FanControlConfig and sent to the hub in channel
 * order. The boolean outcome goes in e.Result. Two further helpers open a profile register on the
 * same group to change one channel to fixed mode or to read its temperature input.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Norrano.FanHub.Devices;
using Norrano.FanHub.Configuration;

using Norrano.Metro.SmartFan;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;

using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

using SmartFanConsole.Utilities;

namespace SmartFanConsole.MetroDialog.FanHub
{
    /// <summary>
    /// The caller starts it with RunWorkerAsync, passing a FanHubEasyProfileConfig as the argument.
    /// </summary>
    public class FanHubEasyProfileBackgroundWorker : BackgroundWorker
    {
        private const int VAL_MAX_WAIT_TIME = 2000;

        private IFanControlHubBase m_fanControlHubManager;

        public FanHubEasyProfileBackgroundWorker(IFanControlHubBase targetFanControlHubManager, uint targetDeviceSequenceID)
        {
            m_fanControlHubManager = targetFanControlHubManager;

            DeviceSequenceID = targetDeviceSequenceID;
            // DoWork is hooked here, so every instance runs the same pipeline without the caller
            // wiring it.
            this.DoWork += new DoWorkEventHandler( FanHubEasyProfileBackgroundWorker_DoWork );
        }

        public uint DeviceSequenceID { get; private set; }

        private void FanHubEasyProfileBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The config of Easy Profile
            FanHubEasyProfileConfig sourceFanHubEasyProfileConfig = null;

            // The device info of FANHUB instance.
            FanHubDeviceInfo targetDeviceInfo = null;
            uint currentGroupIndex = 0;
            List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs = null;

            // These early exits leave e.Result null, not false. A completion handler therefore
            // sees null for a missing manager, a missing argument, NoCoolingDevice or a failed
            // group read, and false only for a generation or send failure.
            if (false == (sender is BackgroundWorker))
            {
                return;
            }

            if ( null == m_fanControlHubManager )
            {
                return;
            }

            sourceFanHubEasyProfileConfig = e.Argument as FanHubEasyProfileConfig;
            if (null == sourceFanHubEasyProfileConfig)
            {
                return;
            }
            
            if (sourceFanHubEasyProfileConfig.Mode == SmartFanBasicModes.NoCoolingDevice)
            {
                // Do not care about "NoCoolingDevice" case.
                return;
            }

            // Built from live hub values and the sequence ID. This description identifies the
            // device whose profile storage the creator and registers open.
            targetDeviceInfo = new FanHubDeviceInfo();
            targetDeviceInfo.SequenceID                 = this.DeviceSequenceID;
            targetDeviceInfo.VendorID                   = m_fanControlHubManager.Vendor;
            targetDeviceInfo.ProductID                  = m_fanControlHubManager.ProductID;
            targetDeviceInfo.FanControlCount            = (uint)m_fanControlHubManager.FanControlCount;
            targetDeviceInfo.TemperatureInCount         = (uint)m_fanControlHubManager.TemperatureInCount;

            // The same group index is used both to write the new profile and to read it back, so
            // both steps address one group.
            if (false == RetrieveProfileGroupSelection(targetDeviceInfo, out currentGroupIndex))
            {
                return;
            }

            // Modify the Profile for "Fixed Mode"
            newSmartFanMultiCurveConfigs = new List<SmartFanMultiCurveConfig>();

            // The list is created by the caller and filled in place. The ref modifier is not
            // needed to receive the items.
            if (false == GenerateSmartFanConfigs(targetDeviceInfo, currentGroupIndex, m_fanControlHubManager.FanControlCount, 
                                                     sourceFanHubEasyProfileConfig.Mode, ref newSmartFanMultiCurveConfigs))
            {
                // [Exception] Generate SmartFan configs encountered an exception when generating profiles.
                e.Result = false;
                return ;
            }

            e.Result = SetupFanControl(newSmartFanMultiCurveConfigs);
        }

        /// <summary>
        /// Sends min(config count, channel count) configs, starting at channel 0. For example, 4
        /// configs on a hub reporting 3 channels sets channels 0 to 2. It stops at the first Set
        /// that returns false. A channel whose conversion fails is skipped and leaves bRet at its
        /// previous value, so the result reflects the last Set actually attempted.
        /// </summary>
        private bool SetupFanControl(List<SmartFanMultiCurveConfig> newSmartFanMultiCurveConfigs)
        {
            bool bRet = false;

            int iCount = 0;
            if (null == m_fanControlHubManager)
            {
                return bRet;
            }
            // A hub with no channels returns false before any command is sent.
            if (m_fanControlHubManager.FanControlCount.Equals(0))
            {
                return bRet;
            }

            if (newSmartFanMultiCurveConfigs.Count.Equals(0))
            {
                return bRet;
            }

            iCount = newSmartFanMultiCurveConfigs.Count < m_fanControlHubManager.FanControlCount ?
                                 newSmartFanMultiCurveConfigs.Count : m_fanControlHubManager.FanControlCount;
            try
            {
                for (int iIndex = 0; iIndex < iCount; iIndex++)
                {
                    FanControlConfig fanControlConfig = new FanControlConfig();
                    if (HIDDataConverter.To(newSmartFanMultiCurveConfigs[iIndex].SmartModeConfig,
                        newSmartFanMultiCurveConfigs[iIndex].TemperatureInputSelection,
                        ref fanControlConfig))
                    {
                        // The channel index doubles as the hub's fan-control index, so list order
                        // must match channel order.
                        bRet = m_fanControlHubManager.Set(iIndex, fanControlConfig);

                        if (false == bRet)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(70); //sleep 70 ms to avoid set commmand too faster.
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Channels already set before the exception keep their new settings; only the
                // reported result becomes false.
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Generate the SmartFan configs with the specified index 
        /// parameter in device modulator
        /// </summary>
		/// <param name="sourceDeviceInfo"> Specify the source device. </param>
        /// <param name="sourceProfileGroupIndex"> Specify the source profile group index. </param>
		/// <param name="sourceFanControlCount"> The FAN control count of specified device. </param>
		/// <param name="newSmartFanBasicMode"> The target easy profile's mode. </param>
        /// <param name="pNewSmartFanMultiCurveConfigs"> The list of new smart fan multi curve configs. </param>
        private bool GenerateSmartFanConfigs(FanHubDeviceInfo              sourceDeviceInfo,
                                             uint                          sourceProfileGroupIndex,
                                             int                           sourceFanControlCount,
                                             SmartFanBasicModes            newSmartFanBasicMode,
                                             ref List<SmartFanMultiCurveConfig> pNewSmartFanMultiCurveConfigs)
        {
            // Clears the list first, so a reused list never mixes old and new entries. It then
            // reads indexes 0 to sourceFanControlCount-1. If a read fails, it returns false with
            // the entries read so far still in the list. The finally block disposes the creator
            // and register on every path, including early returns.
            bool bRet = false;

            int iCount = 0;
            FanHubProfileCreator                refSourceFanHubProfileCreator   = null;
            FanHubProfileRegisterCurrent        refSourceFanHubProfileRegister  = null;

            if (null == pNewSmartFanMultiCurveConfigs)
            {
                return bRet;
            }
            if (pNewSmartFanMultiCurveConfigs.Count > 0)
            {
                pNewSmartFanMultiCurveConfigs.Clear();
            }
            if (sourceFanControlCount.Equals(0))
            {
                return bRet;
            }

            iCount = sourceFanControlCount;

            try
            {
                refSourceFanHubProfileCreator = new FanHubProfileCreator(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo, sourceProfileGroupIndex);
                
                // The mode must be written before the register is opened and read, so the read
                // returns the new mode's curves for this group.
                bRet = refSourceFanHubProfileCreator.Write(newSmartFanBasicMode);
                if (false == bRet)
                {
                    // [Exception] From profile creator failed to write the profile.
                    return bRet;
                }

                
                refSourceFanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo, sourceProfileGroupIndex);
                for (int iIndex = 0; iIndex < iCount; iIndex++)
                {
                    SmartFanMultiCurveConfig newSmartFanMultiCurveConfig = new SmartFanMultiCurveConfig();
                    
                    bRet = refSourceFanHubProfileRegister.Read(iIndex, ref newSmartFanMultiCurveConfig);
                    if (false == bRet)
                    {
                        // [Exception] From Profile register failed to read the profile.
                        return bRet;
                    }

                    pNewSmartFanMultiCurveConfigs.Add(newSmartFanMultiCurveConfig);
                }

                // Reaching this line means every read succeeded, so the result is true whenever
                // the count was positive.
                bRet = pNewSmartFanMultiCurveConfigs.Count > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bRet = false;
            }
            finally
            {
                if (null != refSourceFanHubProfileCreator)
                {
                    refSourceFanHubProfileCreator.Dispose();
                }
                if (null != refSourceFanHubProfileRegister)
                {
                    refSourceFanHubProfileRegister.Dispose();
                }
            }

            return bRet;
        }

        /// <summary>
        /// Reads the channel's stored config (the read result is not checked) and marks it
        /// FixedMode. It converts the percentage to a PWM level, using PwmResolution minus 1 as the
        /// top of the scale. It then takes the modulator's RPM-fixed template and copies it into
        /// FixedModeConfig, keeping the channel's own temperature input. Finally it sets FanSpeed
        /// and writes the config back to the same group.
        /// </summary>
        private bool ChangeRpmFixedModeInProfile(FanHubDeviceInfo sourceDeviceInfo, uint sourceProfileGroupIndex, int fanControlIndex, float upperPwmPercetage, float fanSpeedValue)
        {
            bool bRet = false;

            FanHubProfileRegisterCurrent _fanHubProfileRegister = null;
            SmartFanMultiCurveConfig tmpMultiCurveConfig = null;
            SmartFanControlConfig rpmFixedModeProfile = null;

            SmartFanControlConfig _tmpRpmFixedModeConfig = null;

            try
            {
                _fanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo, sourceProfileGroupIndex);

                tmpMultiCurveConfig = new SmartFanMultiCurveConfig();
                _fanHubProfileRegister.Read(fanControlIndex, ref tmpMultiCurveConfig);

                tmpMultiCurveConfig.Mode = Norrano.EnvironmentControl.Common.CoolingDevice.Fan.FanConfigMode.FixedMode;

                float _tmpFixedPwmLevel = SmartFanDutyCycleConverter.ToPwm((int)FanHubSpecification.Attributes.PwmResolution - 1, upperPwmPercetage);

                SmartFanMultiCurveConfigProfileModulator _modulator = new SmartFanMultiCurveConfigProfileModulator();
                _modulator.GetRPMFixedModeProfile(Convert.ToInt32( _tmpFixedPwmLevel ), out rpmFixedModeProfile);

                _tmpRpmFixedModeConfig = tmpMultiCurveConfig.FixedModeConfig;
                SmartFanControlConfigConverter.Copy(rpmFixedModeProfile, tmpMultiCurveConfig.TemperatureInputSelection, ref _tmpRpmFixedModeConfig);

                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // value: 1200.6 becomes 1201 and 2.5 becomes 2.
                tmpMultiCurveConfig.FixedModeConfig.FanConfig.FanSpeed = Convert.ToInt32(fanSpeedValue);
                _fanHubProfileRegister.Write(fanControlIndex, tmpMultiCurveConfig);

                bRet = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                bRet = false;
            }
            finally
            {
                if (null != _fanHubProfileRegister)
                {
                    _fanHubProfileRegister.Dispose();
                }
            }

            return bRet;
        }

        private void RetrieveTemperatureInIndexFromProfile(FanHubDeviceInfo sourceDeviceInfo, uint sourceProfileGroupIndex, int fanControlIndex, out int pCurrentTemperatureInputSelection)
        {
            FanHubProfileRegisterCurrent _fanHubProfileRegister = null;
            SmartFanMultiCurveConfig tmpMultiCurveConfig = null;
            // Stays -1 if the read returns false or throws, so callers can tell a failed lookup
            // from a real selection.
            pCurrentTemperatureInputSelection  = -1;

            try
            {
                _fanHubProfileRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo, sourceProfileGroupIndex);

                tmpMultiCurveConfig = new SmartFanMultiCurveConfig();
                if (false == _fanHubProfileRegister.Read(fanControlIndex, ref tmpMultiCurveConfig))
                {
                    return ;
                }

                pCurrentTemperatureInputSelection = tmpMultiCurveConfig.TemperatureInputSelection ;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                if (null != _fanHubProfileRegister)
                {
                    _fanHubProfileRegister.Dispose();
                }
            }

            return ;
        }
        /// <summary>
        /// Returns the register's read result, with destinationGroupIndex set to 0 beforehand.
        /// Exceptions from the constructor or Read are not caught here; when they happen inside
        /// DoWork, they reach the completion handler as its Error.
        /// </summary>
        private bool RetrieveProfileGroupSelection(FanHubDeviceInfo sourceDeviceInfo, out uint destinationGroupIndex)
        {
            bool bRet = false;

            destinationGroupIndex = 0;

            FanHubProfileGroupSelectionRegister groupSelect = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName,
                                                                                                                    FanHubDeviceInfoConverter.DeviceName,
                                                                                                                    sourceDeviceInfo);
            bRet = groupSelect.Read(ref destinationGroupIndex);

            groupSelect.Dispose();

            return bRet;
        }
    }
}
