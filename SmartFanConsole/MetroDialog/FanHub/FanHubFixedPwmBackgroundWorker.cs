/*
 * Runs one fixed-PWM change for one fan on a hub as background work. The caller starts the worker
 * with a fan request as its argument. The work reads that fan's current speed, and if it reads
 * zero, briefly drives every fan to full PWM to see whether this fan responds. It then switches
 * the fan's stored profile in the active profile group to fixed mode, converts the resulting
 * config and sends it to the hub. e.Result is set only when every step before the send succeeds.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using Norrano.FanHub.Devices;
using Norrano.FanHub.Configuration;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace SmartFanConsole.MetroDialog.FanHub
{
    public class FanHubFixedPwmBackgroundWorker : BackgroundWorker
    {
        /********
         * Parameters
         ********/
        private const int VAL_MAX_WAIT_TIME = 2000;
        /// <summary>
        /// Hub used for every sensor read, PWM probe and config send; when it is null, the work and
        /// the profile change return without doing anything.
        /// </summary>
        private IFanControlHubBase m_fanControlHubManager;

        /********
         * Functions
         ********/
        public FanHubFixedPwmBackgroundWorker(IFanControlHubBase targetFanControlHubManager, uint targetDeviceSequenceID) : base()
        {
            m_fanControlHubManager = targetFanControlHubManager;
            DeviceSequenceID = targetDeviceSequenceID;
            // Because the handler is attached here, RunWorkerAsync must be given a FanHubFixedPwm
            // as its argument, or the work returns at once.
            this.DoWork += FanHubFixedPwmBackgroundWorker_DoWork;
        }

        /********
         * Functions
         ********/
        public uint DeviceSequenceID { get; private set; }

        /********
         * Functions : Background Worker
         ********/
        private void FanHubFixedPwmBackgroundWorker_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            bool retValue = false;
            FanHubFixedPwm pTargetFixedPwm = null;
            float pTargetFanCurrentSpeed = 0;
            SmartFanControlConfig pSourceFanControlConfig = null;
            FanControlConfig pDestinationFanControlConfig = null;
            int pNewTemperatureInSelection = 0;

            // Each early return in this method leaves e.Result unset, so the completed event sees
            // null rather than false.
            if (m_fanControlHubManager == null)
                return;

            if (!(sender is BackgroundWorker))
                return;

            pTargetFixedPwm = e.Argument as FanHubFixedPwm;
            if (pTargetFixedPwm == null)
                return;
            System.Console.WriteLine("Info: FanControlIndex = {0}, FanPwmPercetage = {1}, FanSpeed = {2}"
                , pTargetFixedPwm.FanControlIndex, pTargetFixedPwm.FanPwmPercetage, pTargetFixedPwm.FanSpeed);

            // Failure here means the hub reported no sensors or none titled for this fan, so
            // nothing on the device is changed.
            retValue = RetrieveFanSpeed(pTargetFixedPwm.FanControlIndex, out pTargetFanCurrentSpeed);
            if (!retValue)
                return;
            System.Console.WriteLine("  Fan#{0} Speed = {1} RPM", pTargetFixedPwm.FanControlIndex, pTargetFanCurrentSpeed);

            // Check FAN is SIO control
            if (pTargetFanCurrentSpeed == 0)
            {
                // A zero reading starts the probe, which changes the PWM of every fan on the hub,
                // not only this one.
                if (!CheckFanControlExist(pTargetFixedPwm.FanControlIndex))
                    return;
            }

            // A fresh config is passed so the null check in ChangeRpmFixedModeInProfile passes; on
            // success it is replaced by the generated fixed-mode config.
            pSourceFanControlConfig = new SmartFanControlConfig();
            // A failed profile read or write ends the job with no device change.
            if (!ChangeRpmFixedModeInProfile(pTargetFixedPwm.FanControlIndex, pTargetFixedPwm.FanPwmPercetage, pTargetFixedPwm.FanSpeed, out pNewTemperatureInSelection, ref pSourceFanControlConfig))
            {
                System.Console.WriteLine("Write SmartFanMultiCurveConfig file is failed.");
                return;
            }

            pDestinationFanControlConfig = new FanControlConfig();            
            // Combines the generated config with the temperature input read from the stored
            // profile into the FanControlConfig that the hub's Set call takes.
            Utilities.HIDDataConverter.To(pSourceFanControlConfig, pNewTemperatureInSelection, ref pDestinationFanControlConfig);

            // Only this path sets e.Result, to the hub's own success flag.
            retValue = m_fanControlHubManager.Set(pTargetFixedPwm.FanControlIndex, pDestinationFanControlConfig);
            e.Result = retValue;
        }

        #region // Get Fan Speed Function
        /// <summary>
        /// Takes a new snapshot of all sensors from the hub on each call, so the probe gets a
        /// current value when it reads again after waiting.
        /// </summary>
        private bool RetrieveFanSpeed(int fanControlIndex, out float pTargetFanSpeed)
        {
            bool retValue = false;
            List<HIDHardwareMonitorData> pHardwareMonitoredDatas = null;
            pTargetFanSpeed = 0;

            if (m_fanControlHubManager == null)
                return retValue;

            pHardwareMonitoredDatas = new List<HIDHardwareMonitorData>();
            m_fanControlHubManager.GetHardwareMonitor(ref pHardwareMonitoredDatas);

            // Check Hardware list is empty
            if (pHardwareMonitoredDatas.Count == 0)
                return retValue;

            retValue = RetrieveFanSpeed(fanControlIndex, pHardwareMonitoredDatas, out pTargetFanSpeed);
            return retValue;
        }
        private bool RetrieveFanSpeed(int fanControlIndex, List<HIDHardwareMonitorData> hardwareMonitoredDatas, out float pTargetFanSpeed)
        {
            bool retValue = false;
            int pTargetIndex = 0;
            string pTargetTitle = string.Empty;
            pTargetFanSpeed = 0;

            // Check Hardware list is empty
            if (hardwareMonitoredDatas.Count == 0)
                return retValue;

            // Sensor titles are one-based: index 0 looks up "Fan 1", index 2 looks up "Fan 3".
            RetrieveFanControlTitle(fanControlIndex, out pTargetTitle);
            // A match needs both the fan sensor type and this exact title; a negative index means
            // not found, and the speed stays 0.
            pTargetIndex = FindData.IndexOf(hardwareMonitoredDatas, SensorTypes.Fan, pTargetTitle);
            if (pTargetIndex < 0)
                return retValue;

            pTargetFanSpeed = hardwareMonitoredDatas[pTargetIndex].Value;
            retValue = true;
            return retValue;
        }
        private void RetrieveFanControlTitle(int fanControlIndex, out string fanControlTitle)
        {
            fanControlTitle = string.Empty;
            fanControlTitle = String.Format("Fan {0}", fanControlIndex + 1);
        }
        private bool CheckFanControlExist(int fanControlIndex)
        {
            bool retValue = false;
            float pTargetFanSpeed = 0;
            List<byte> pTargetFanControlPWM = null;

            try
            {
                // Testing: PWM to Maximum
                pTargetFanControlPWM = new List<byte>();
                // One byte per fan the hub reports; with FanControlCount 3 the list becomes {255,
                // 255, 255}.
                for (int i = 0; i < m_fanControlHubManager.FanControlCount; i++)
                    pTargetFanControlPWM.Add(byte.MaxValue);

                if (m_fanControlHubManager.SetFanPWM(pTargetFanControlPWM))
                {
                    // Blocks this worker thread for two seconds so the fan can spin up; a failed
                    // read after the wait leaves the speed 0, and the fan counts as absent.
                    Thread.Sleep(VAL_MAX_WAIT_TIME);

                    // Check Fan Speed
                    RetrieveFanSpeed(fanControlIndex, out pTargetFanSpeed);
                    retValue = pTargetFanSpeed > 0;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            finally
            {
                // Once the full-PWM list was built, every fan is set to 0 afterwards, for example
                // {0, 0, 0} for three fans, even if the probe threw; with no fans the list is
                // empty and no reset is sent.
                if (pTargetFanControlPWM.Count > 0)
                {
                    // Release the Resource
                    pTargetFanControlPWM.Clear();
                    for (int i = 0; i < m_fanControlHubManager.FanControlCount; i++)
                        pTargetFanControlPWM.Add(byte.MinValue);
                    m_fanControlHubManager.SetFanPWM(pTargetFanControlPWM);
                }
            }

            return retValue;
        }
        #endregion

        #region // Change Current Profile FixedMode Function
        /// <summary>
        /// Reads the fan's stored profile from the currently selected group, switches it to fixed
        /// mode with a PWM derived from the percentage, stores the fan speed and writes the profile
        /// back, then gives the caller a clone of the generated fixed-mode config. Any exception is
        /// logged and reported as false.
        /// </summary>
        private bool ChangeRpmFixedModeInProfile(int fanControlIndex, float upperPwmPercetage, float fanSpeedValue, out int pNewTemperatureInSelection, ref SmartFanControlConfig pNewFixedModeConfig)
        {
            bool retValue = false;
            FanHubDeviceInfo pTargetDeviceInfo = null;
            uint pTargetProfileGroupSelection = 0;
            FanHubProfileRegisterCurrent pTargetCurrentRegister = null;
            SmartFanMultiCurveConfig pOriginFanCurveConfig = null;
            SmartFanControlConfig pExtraConfig = null;
            SmartFanControlConfig pTargetConfig = null;
            float pFanPWM = 0;

            // The out parameter keeps this value when the method returns before the stored profile
            // is read.
            pNewTemperatureInSelection = 64;
            if (pNewFixedModeConfig == null)
                return retValue;
            // The caller's extra vector configs are cleared first, so they end up empty even when
            // a later step fails.
            if (pNewFixedModeConfig.ExtraVectorConfigs.Count > 0)
                pNewFixedModeConfig.ExtraVectorConfigs.Clear();

            if (m_fanControlHubManager == null)
                return retValue;

            // The device identity is rebuilt from the hub on each call and passed to both register
            // classes below.
            pTargetDeviceInfo = new FanHubDeviceInfo();
            pTargetDeviceInfo.SequenceID = DeviceSequenceID;
            pTargetDeviceInfo.VendorID = m_fanControlHubManager.Vendor;
            pTargetDeviceInfo.ProductID = m_fanControlHubManager.ProductID;
            pTargetDeviceInfo.FanControlCount = (uint)m_fanControlHubManager.FanControlCount;
            pTargetDeviceInfo.TemperatureInCount = (uint)m_fanControlHubManager.TemperatureInCount;

            // Retrieve Current Profile Group Selection
            retValue = RetrieveProfileGroupSelection(pTargetDeviceInfo, out pTargetProfileGroupSelection);
            // Without the active group number no profile register can be opened, so the method
            // stops here with false.
            if (!retValue)
                return retValue;

            try
            {
                // Initialize 
                pTargetCurrentRegister = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, pTargetDeviceInfo, pTargetProfileGroupSelection, false);

                pOriginFanCurveConfig = new SmartFanMultiCurveConfig();
                // Loads the stored curve config for this fan from the active group; nothing is
                // written when this read fails.
                retValue = pTargetCurrentRegister.Read(fanControlIndex, ref pOriginFanCurveConfig);
                if (!retValue)
                    return retValue;
                pOriginFanCurveConfig.Mode = FanConfigMode.FixedMode; // Set Fan Control Mode : FixedMode
                // This stored temperature input goes back to the caller and is also used by the
                // copy below.
                pNewTemperatureInSelection = pOriginFanCurveConfig.TemperatureInputSelection;

                // Converts the percentage with 255 as the full-scale value; Convert.ToInt32 below
                // rounds the float to the nearest integer, with ties going to the even value.
                pFanPWM = SmartFanDutyCycleConverter.ToPwm(255f, upperPwmPercetage);

                // Read Mode FanPWM 
                SmartFanMultiCurveConfigProfileModulator pFanCurveModulator = new SmartFanMultiCurveConfigProfileModulator();

                pFanCurveModulator.GetRPMFixedModeProfile(Convert.ToInt32(pFanPWM), out pExtraConfig);

                // Refers to the fixed-mode config inside the profile that was read, which the copy
                // fills before the write.
                pTargetConfig = pOriginFanCurveConfig.FixedModeConfig;


                // A failed copy stops before the write, so no stale fixed-mode values are stored.
                retValue = SmartFanControlConfigConverter.Copy(pExtraConfig, pOriginFanCurveConfig.TemperatureInputSelection, ref pTargetConfig);
                if (!retValue)
                    return retValue;
                // The fan speed is rounded to the nearest integer in the same way as the PWM.
                pOriginFanCurveConfig.FixedModeConfig.FanConfig.FanSpeed = Convert.ToInt32(fanSpeedValue);
                // Writes the whole profile back for this fan index, the mode change included.
                retValue = pTargetCurrentRegister.Write(fanControlIndex, pOriginFanCurveConfig);
                if (!retValue)
                    return retValue;

                // The caller receives a clone of the generated config, not the profile object that
                // was just written.
                pNewFixedModeConfig = (SmartFanControlConfig)pExtraConfig.Clone();
                retValue = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                retValue = false;
            }
            finally
            {
                // Distroy the program heap memory
                if (pTargetCurrentRegister != null)
                    pTargetCurrentRegister.Dispose();
            }

            return retValue;
        }
        /// <summary>
        /// Reads which profile group is selected on this device; the group index starts at 0, and
        /// the return value is the register's read result.
        /// </summary>
        private bool RetrieveProfileGroupSelection(FanHubDeviceInfo sourceDeviceInfo, out uint destinationGroupIndex)
        {
            bool retValue = false;
            destinationGroupIndex = 0;

            FanHubProfileGroupSelectionRegister pProfileGroupSelectionRegister = new FanHubProfileGroupSelectionRegister(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo);
            retValue = pProfileGroupSelectionRegister.Read(ref destinationGroupIndex);

            // Release the program resource
            pProfileGroupSelectionRegister.Dispose();
            return retValue;
        }
        #endregion
    }
}
