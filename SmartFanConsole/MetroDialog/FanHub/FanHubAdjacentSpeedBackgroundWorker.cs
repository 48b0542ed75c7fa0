/*
 * Runs on a background thread to bring one fan channel of a hub to a requested RPM and store that
 * choice as a fixed-mode profile. DoWork takes a FanHubAdjacentSpeed argument and walks five
 * steps: it reads the selected profile group, reads the fan's current RPM (probing at full PWM
 * when it reads zero), looks up a duty cycle in the saved calibration data, writes a fixed-mode
 * profile with it, then searches the live fan downward for a duty cycle within a widening RPM
 * tolerance. Each helper opens and disposes its own registry object, built from the
 * FanHubDeviceInfo assembled in step 1.
 */
namespace SmartFanConsole.MetroDialog.FanHub
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
    using Norrano.EnvironmentControl.Common.HardwareMonitor;
    using Norrano.FanHub.Configuration;
    using Norrano.FanHub.Devices;
    using Norrano.FanHub.HumanInterfaceDevices;
    using SmartFanConsole.Utilities;

    /// <summary>
    /// 
    /// </summary>
    public class FanHubAdjacentSpeedBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        ///  VAL_MAX_WAIT_TIME
        /// </summary>
        private const int VAL_MAX_WAIT_TIME = 2000;
        /// <summary>
        /// 
        /// </summary>
        private IFanControlHubBase m_fanControlHubManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FanHubAdjacentSpeedBackgroundWorker" /> class.
        /// </summary>
        /// <param name="targetFanControlHubManager">The target fan control hub manager.</param>
        /// <param name="targetDeviceSequenceID">The target device sequence identifier.</param>
        public FanHubAdjacentSpeedBackgroundWorker(IFanControlHubBase targetFanControlHubManager, UInt32 targetDeviceSequenceID)
        {
            // The hub manager is kept for the worker's lifetime and used for every sensor read,
            // PWM write and profile push; when it is null, DoWork returns before touching
            // anything. VAL_MAX_WAIT_TIME (2000 ms) is the wait after each PWM change before RPM
            // is read.
            this.m_fanControlHubManager = targetFanControlHubManager;
            // Copied into the FanHubDeviceInfo built in DoWork, which the registry objects use to
            // find this device's stored profiles and calibration data.
            this.DeviceSequenceID = targetDeviceSequenceID;

            // The caller starts the worker with a FanHubAdjacentSpeed; it reaches the handler as
            // e.Argument, and any other argument type makes DoWork return without effect.
            this.DoWork += this.FanHubAdjacentSpeedBackgroundWorker_DoWork;
        }

        /// <summary>
        ///  Gets the device sequence identifier.
        /// </summary>
        /// <value>
        /// The device sequence identifier.
        /// </value>
        public UInt32 DeviceSequenceID
        {
            get;
            private set;
        }

        /// <summary>
        ///  Fans the hub adjacent speed background worker do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void FanHubAdjacentSpeedBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FanHubAdjacentSpeed pAdjacentSpeedArgument = null;
            FanHubDeviceInfo targetFanControlHubInfo = null;
            UInt32 readSelectedProfileGroup = 0;
            float readDutyCyclePercetage = 0f;
            float newPwmPercetage = 0f;
            bool bFoundInTestRun = false;
            float allowedFanSpeedDiff = 0f;
            // Tolerance step in RPM for the refinement passes: pass one accepts a reading within
            // 100 RPM of the target, pass two within 200, pass three within 300.
            float targetFanSpeedDiff = 100f;

            // A non-BackgroundWorker sender, a null hub manager or a missing argument each end the
            // work before any device access.
            if ((sender as BackgroundWorker) == null)
                return;

            if (this.m_fanControlHubManager == null)
                return;

            pAdjacentSpeedArgument = e.Argument as FanHubAdjacentSpeed;

            if (pAdjacentSpeedArgument == null)
                return;

            System.Console.WriteLine("Info: fanControlIndex = {0}, targetFanSpeed = {1}",
                    pAdjacentSpeedArgument.FanControlIndex, pAdjacentSpeedArgument.FanSpeed);
            // << Step 1 >>
            // Retrieve current profile group selection index
            targetFanControlHubInfo = new FanHubDeviceInfo();
            targetFanControlHubInfo.SequenceID = this.DeviceSequenceID;
            targetFanControlHubInfo.VendorID = this.m_fanControlHubManager.Vendor;
            targetFanControlHubInfo.ProductID = this.m_fanControlHubManager.ProductID;
            targetFanControlHubInfo.FanControlCount = (uint)this.m_fanControlHubManager.FanControlCount;
            targetFanControlHubInfo.TemperatureInCount = (uint)this.m_fanControlHubManager.TemperatureInCount;
            // The selected group decides which stored profile steps 4 and 5 read and rewrite; if
            // it cannot be read, nothing is changed.
            if (!RetrieveProfileGroupSelection(targetFanControlHubInfo, out readSelectedProfileGroup))
                return;

            // << Step 2 >>
            // Retrieve current fan speed of fan control
            if (!RetrieveFanSpeed(pAdjacentSpeedArgument.FanControlIndex, out readDutyCyclePercetage))
                return;
            // Here readDutyCyclePercetage holds the measured RPM, not a percentage, which is why
            // it is printed as RPM; step 3 overwrites it with a duty cycle.
            System.Console.WriteLine("  Fan#{0} Speed = {1} RPM",
                pAdjacentSpeedArgument.FanControlIndex, readDutyCyclePercetage);
            // A zero reading triggers a probe at full PWM, and the work stops only if the fan
            // still shows no RPM; any nonzero reading skips the probe.
            if (readDutyCyclePercetage == 0)
            {
                if (!CheckFanControlExist(pAdjacentSpeedArgument.FanControlIndex))
                    return;
            }

            // << Step 3 >>
            // Retrieve ‘x’ from FanSpeed.dat
            if (!RetrieveDutyCycleInFile(targetFanControlHubInfo,
                pAdjacentSpeedArgument.FanControlIndex, pAdjacentSpeedArgument.FanSpeed, out readDutyCyclePercetage))
                return;

            // << Step 4 >>
            // Serialize SmartFanMultiCurveConfig.dat
            if (!ChangeRpmFixedModeInProfile(targetFanControlHubInfo, readSelectedProfileGroup,
                pAdjacentSpeedArgument.FanControlIndex, readDutyCyclePercetage, pAdjacentSpeedArgument.FanSpeed))
            {
                // A failed write is only logged; step 5 still runs and, if it finds a better duty
                // cycle, writes the profile again.
                System.Console.WriteLine("Write SmartFanMultiCurveConfig file is failed.");
            }

            // << Step 5 >>
            // Set the target pwm of fan control to the fan control of FanHub
            if (readDutyCyclePercetage > 0)
            {
                // A positive duty cycle is refined on the live fan. Each pass restarts from the
                // step 3 duty cycle and steps down one percent at a time, with the accepted gap
                // growing by 100 RPM per pass, so there are at most three passes.
                allowedFanSpeedDiff = targetFanSpeedDiff;
                for (int nPageIndex = 0; nPageIndex < 3; nPageIndex++)
                {
                    bFoundInTestRun = false;
                    // FanTestRunOperation returns its found duty cycle through this out variable.
                    newPwmPercetage = 0;
                    FanTestRunOperation(targetFanControlHubInfo, readSelectedProfileGroup,
                        pAdjacentSpeedArgument, false, allowedFanSpeedDiff, readDutyCyclePercetage,
                        out bFoundInTestRun, out newPwmPercetage);
                    // Only a found duty cycle replaces the step 4 value; the stored target RPM
                    // stays the requested one. A failed write ends the work, a successful one ends
                    // the passes.
                    if (bFoundInTestRun)
                    {
                        if (!ChangeRpmFixedModeInProfile(targetFanControlHubInfo, readSelectedProfileGroup,
                            pAdjacentSpeedArgument.FanControlIndex, newPwmPercetage, pAdjacentSpeedArgument.FanSpeed))
                        {
                            System.Console.WriteLine("Write SmartFanMultiCurveConfig file is failed.");
                            return;
                        }
                        break;
                    }

                    // No match within this tolerance, so widen it and retry; if the third pass
                    // also fails, the profile keeps the step 4 duty cycle.
                    allowedFanSpeedDiff = allowedFanSpeedDiff + targetFanSpeedDiff;
                }
            }
            else
            {
                // A duty cycle that is not positive is replaced by 5 percent, which is stored in
                // the profile and, through StopFanOperation, applied to the hub at once, with no
                // search and no RPM check.
                readDutyCyclePercetage = 5;
                if (!ChangeRpmFixedModeInProfile(targetFanControlHubInfo, readSelectedProfileGroup,
                    pAdjacentSpeedArgument.FanControlIndex, readDutyCyclePercetage, pAdjacentSpeedArgument.FanSpeed))
                {
                System.Console.WriteLine("Write SmartFanMultiCurveConfig file is failed.");
                }
            StopFanOperation(targetFanControlHubInfo, readSelectedProfileGroup,
                        pAdjacentSpeedArgument, readDutyCyclePercetage);
            }
        }

        /// <summary>
        /// Retrieves the fan speed.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="pTargetFanSpeed">The p target fan speed.</param>
        /// <returns></returns>
        private bool RetrieveFanSpeed(int fanControlIndex, out float pTargetFanSpeed)
        {
            // Takes one snapshot of all hardware-monitor sensors and lets the list overload pick
            // this fan's reading. Returns false with a speed of 0 when the hub manager is null or
            // the snapshot is empty, so a failed read and a stopped fan give the same value.
            bool bIsSucceed = false;
            List<HIDHardwareMonitorData> lstHardwareMonitoredDatas = null;

            pTargetFanSpeed = 0;

            if (this.m_fanControlHubManager == null) return bIsSucceed;



            lstHardwareMonitoredDatas = new List<HIDHardwareMonitorData>();
            this.m_fanControlHubManager.GetHardwareMonitor(ref lstHardwareMonitoredDatas);
            if (lstHardwareMonitoredDatas.Count == 0) return bIsSucceed;

            bIsSucceed = RetrieveFanSpeed(fanControlIndex, lstHardwareMonitoredDatas, out pTargetFanSpeed);

            return bIsSucceed;
        }

        /// <summary>
        /// Retrieves the fan speed.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="hardwareMonitoredDatas">The hardware monitored datas.</param>
        /// <param name="pTargetFanSpeed">The p target fan speed.</param>
        /// <returns></returns>

        private bool RetrieveFanSpeed(int fanControlIndex, List<HIDHardwareMonitorData> hardwareMonitoredDatas, out float pTargetFanSpeed)
        {
            bool bIsSucceed = false;
            int fanSpeedIndex = 0;
            string fanControlTitle = string.Empty;

            pTargetFanSpeed = 0;

            if (hardwareMonitoredDatas.Count == 0) return bIsSucceed;

            // The reading is matched by title: control index 0 matches the Fan-type sensor "Fan
            // 1", index 2 matches "Fan 3". A negative index from FindData means no such sensor,
            // and the method returns false with 0.
            RetrieveFanControlTitle(fanControlIndex, out fanControlTitle);
            fanSpeedIndex = FindData.IndexOf(hardwareMonitoredDatas, SensorTypes.Fan, fanControlTitle);
            if (fanSpeedIndex < 0) return bIsSucceed;

            pTargetFanSpeed = hardwareMonitoredDatas[fanSpeedIndex].Value;

            bIsSucceed = true;

            return bIsSucceed;
        }

        /// <summary>
        /// Retrieves the fan control title.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="fanControlTitle">The fan control title.</param>
        private void RetrieveFanControlTitle(int fanControlIndex, out string fanControlTitle)
        {
            // Titles are one-based while control indexes are zero-based, so index n yields "Fan
            // n+1".
            fanControlTitle = string.Empty;
            fanControlTitle = string.Format("Fan {0}", fanControlIndex + 1);
        }

        /// <summary>
        /// Checks the fan control exist.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <returns></returns>
        private bool CheckFanControlExist(int fanControlIndex)
        {
            // Checks for a spinning fan on one channel: every channel is driven at PWM 0xff, the
            // method waits 2 s, then reads the requested channel. It returns true only when that
            // read exceeds 0 RPM; a failed SetFanPWM, a failed read or an exception all give
            // false.
            bool bIsSucceed = false;
            bool bHasFanSpeed = false;
            float readFanSpeed = 0f;
            List<byte> fanControlPWMOperations = null;

            if (this.m_fanControlHubManager == null) return bIsSucceed;
            
            try
            {
                fanControlPWMOperations = new List<byte>();
                // SetFanPWM takes one byte per fan control in control order, so every channel is
                // driven, not only the probed one.
                for (int nControlIndex = 0; nControlIndex < m_fanControlHubManager.FanControlCount; nControlIndex++)
                {
                    // Fill in all the fan PWM speed fields with MAXIMUM VALUE.
                    // It is expected to see a non-zero PWM value pair to the fan control.
                    // Or the fan control is error 
                    fanControlPWMOperations.Add(0xff);
                }

                bIsSucceed = this.m_fanControlHubManager.SetFanPWM(fanControlPWMOperations);
                if (bIsSucceed)
                {
                    Thread.Sleep(VAL_MAX_WAIT_TIME);
                    RetrieveFanSpeed(fanControlIndex, out readFanSpeed);
                    if (readFanSpeed > 0)
                    {
                        bHasFanSpeed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                bIsSucceed = false;
            }
            finally
            {
                // Recover all controlers
                if (fanControlPWMOperations.Count > 0)
                {
                    // Whatever the outcome, a list of the same length sets every channel to PWM
                    // value 0, so all fans on the hub end at 0 after the probe.
                    fanControlPWMOperations.Clear();
                    for (int nControlIndex = 0; nControlIndex < m_fanControlHubManager.FanControlCount; nControlIndex++)
                    {
                        fanControlPWMOperations.Add(0);
                    }
                    this.m_fanControlHubManager.SetFanPWM(fanControlPWMOperations);
                }
            }
            return bHasFanSpeed;
        }

        /// <summary>
        /// Retrieves the duty cycle in file.
        /// </summary>
        /// <param name="sourceDeviceInfo">The source device information.</param>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="targetFanSpeed">The target fan speed.</param>
        /// <param name="pUpperPwmPercetage">The p upper PWM percetage.</param>
        /// <returns></returns>
        private bool RetrieveDutyCycleInFile(FanHubDeviceInfo sourceDeviceInfo,
            int fanControlIndex, float targetFanSpeed, out float pUpperPwmPercetage)
        {
            // Returns the PwmPercetage of the entry that FanSpeedDataParser.FindClosestFanSpeed
            // picks from this channel's saved calibration list for the target RPM. A failed read
            // or an exception gives false; the registry is disposed on every path, including the
            // early return.
            bool bIsSucceed = false;
            FanHubSpeedDataRegistry fanSpeedDatRegister = null;
            List<FanSpeedData> lstFanSpeedDatas = null;
            FanSpeedDataCollection pObservableFanSpeedDatas = null;
            int fanSpeedIndex = 0;

            pUpperPwmPercetage = 0;

            try
            {
                fanSpeedDatRegister = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName,
                    FanHubDeviceInfoConverter.DeviceName, sourceDeviceInfo);
                lstFanSpeedDatas = new List<FanSpeedData>();
                bIsSucceed = fanSpeedDatRegister.Read(fanControlIndex, ref lstFanSpeedDatas);
                if (!bIsSucceed)
                {
                    return bIsSucceed;
                }

                fanSpeedIndex = 0;
                pObservableFanSpeedDatas = new FanSpeedDataCollection();
                FanSpeedDataParser.ToObservableCollection(lstFanSpeedDatas, ref pObservableFanSpeedDatas);
                FanSpeedDataParser.FindClosestFanSpeed(pObservableFanSpeedDatas, targetFanSpeed,
                    out fanSpeedIndex);
                // When no index is found, bIsSucceed still holds the successful Read result, so
                // the method returns true with a duty cycle of 0, which sends DoWork into its 5
                // percent branch.
                if (fanSpeedIndex >= 0)
                {
                    bIsSucceed = true;
                    pUpperPwmPercetage = pObservableFanSpeedDatas[fanSpeedIndex].PwmPercetage;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                bIsSucceed = false;
            }
            finally
            {
                if (fanSpeedDatRegister != null)
                {
                    fanSpeedDatRegister.Dispose();
                }
            }

            return bIsSucceed;
        }

        /// <summary>
        /// Changes the rpm fixed mode in profile.
        /// </summary>
        ///  <param name="sourceDeviceInfo">The source device information.</param>
        ///  <param name="sourceProfileGroupIndex">The source profile group index.</param>
        ///  <param name="fanControlIndex">Index of the fan control.</param>
        ///  <param name="upperPwmPercetage">The upper PWM percetage.</param>
        ///  <param name="fanSpeedValue">The fan speed value.</param>
        ///  <returns></returns>
        private bool ChangeRpmFixedModeInProfile(FanHubDeviceInfo sourceDeviceInfo, UInt32 sourceProfileGroupIndex,
            int fanControlIndex, float upperPwmPercetage, float fanSpeedValue)
        {
            // Rewrites this channel's profile in the given group as fixed mode: the stored profile
            // is read, its mode set to FixedMode, its fixed-mode settings replaced by a template
            // for the duty cycle, and the requested RPM stored beside them before writing back.
            // Exceptions are logged and return false; the register is disposed on every path.
            bool bIsSucceed = false;
            FanHubProfileRegisterCurrent pFanConfigOut = null;
            SmartFanMultiCurveConfig fanMultiCurveProfile = null;
            SmartFanControlConfig defaultRPMFixedModeProfile = null;
            SmartFanControlConfig rpmFixedModeProfile = null;

            float pwmValue = 0f;
            try
            {
                pFanConfigOut =
                    new FanHubProfileRegisterCurrent(
                        FanHubDeviceInfoConverter.ProductName,
                        FanHubDeviceInfoConverter.DeviceName,
                        sourceDeviceInfo,
                        sourceProfileGroupIndex,
                        false);
                fanMultiCurveProfile = new SmartFanMultiCurveConfig();
                pFanConfigOut.Read(fanControlIndex, ref fanMultiCurveProfile);

                // Change fan mode to be RPM FIXED mode
                fanMultiCurveProfile.Mode = FanConfigMode.FixedMode;

                // Convert the duty cycle percentage to a PWM value between 0 and 255
                // Scales the 0–100 percent duty cycle onto the 0–255 PWM range before building the
                // fixed-mode template.
                pwmValue = SmartFanDutyCycleConverter.ToPwm(255f, upperPwmPercetage);
                SmartFanMultiCurveConfigProfileModulator profileModulator = new SmartFanMultiCurveConfigProfileModulator();
                // Convert.ToInt32 rounds to nearest with halves going to the even neighbour, so
                // 127.5 becomes 128 and 126.5 becomes 126.
                profileModulator.GetRPMFixedModeProfile(Convert.ToInt32(pwmValue), out defaultRPMFixedModeProfile);

                // Retrieve corresponding pwm.
                rpmFixedModeProfile = fanMultiCurveProfile.FixedModeConfig;
                // The template goes into the fixed-mode settings together with the profile's own
                // temperature input selection, taken from the profile read above.
                SmartFanControlConfigConverter.Copy(
                    defaultRPMFixedModeProfile,
                    fanMultiCurveProfile.TemperatureInputSelection,
                    ref rpmFixedModeProfile);
                // The target RPM is stored with the same rounding, so 1249.5 is stored as 1250.
                fanMultiCurveProfile.FixedModeConfig.FanConfig.FanSpeed = Convert.ToInt32(fanSpeedValue);

                // Write data into the target blackfan control profile.
                pFanConfigOut.Write(fanControlIndex, fanMultiCurveProfile);
                bIsSucceed = true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                bIsSucceed = false;
            }
            finally
            {
                if (pFanConfigOut != null)
                {
                    pFanConfigOut.Dispose();
                }
            }
            return bIsSucceed;
        }

        /// <summary>
        /// Retrieves the temperature in.
        /// </summary>
        /// <param name="sourceDeviceInfo">The source device information.</param>
        /// <param name="sourceProfileGroupIndex">The source profile group index.</param>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="pCurrentTemperatureInputSelection">The p current temperature input selection.</param>
        private void RetrieveTemperatureInIndexFromProfile(FanHubDeviceInfo sourceDeviceInfo, UInt32 sourceProfileGroupIndex,
            int fanControlIndex, out int pCurrentTemperatureInputSelection)
        {
            // The out value stays -1 when the read fails or throws; both callers treat -1 as a
            // reason to stop before pushing anything to the hub.
            FanHubProfileRegisterCurrent pBlackfanProfileConfig = null;
            SmartFanMultiCurveConfig fanProfile = null;

            pCurrentTemperatureInputSelection = -1;
            try
            {
                pBlackfanProfileConfig = new FanHubProfileRegisterCurrent(
                        FanHubDeviceInfoConverter.ProductName,
                        FanHubDeviceInfoConverter.DeviceName,
                        sourceDeviceInfo,
                        sourceProfileGroupIndex,
                        false);
                fanProfile = new SmartFanMultiCurveConfig();
                if (!pBlackfanProfileConfig.Read(fanControlIndex, ref fanProfile))
                {
                    return;
                }

                pCurrentTemperatureInputSelection = fanProfile.TemperatureInputSelection;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
            finally
            {
                if (pBlackfanProfileConfig != null)
                {
                    pBlackfanProfileConfig.Dispose();
                }
            }
        }

        /// <summary>
        /// Retrieves the profile group selection.
        /// </summary>
        /// <param name="sourceDeviceInfo">The source device information.</param>
        /// <param name="destinationGroupIndex">Description index of the destination group.</param>
        /// <returns></returns>
        private bool RetrieveProfileGroupSelection(FanHubDeviceInfo sourceDeviceInfo, out UInt32 destinationGroupIndex)
        {
            // Unlike the other helpers this has no try block, so an exception from the register
            // passes up to DoWork; on a normal return the register is disposed.
            bool bIsSucceed = false;
            destinationGroupIndex = 0;
            FanHubProfileGroupSelectionRegister profileGroupRegister = new FanHubProfileGroupSelectionRegister(
                        FanHubDeviceInfoConverter.ProductName,
                        FanHubDeviceInfoConverter.DeviceName,
                        sourceDeviceInfo);

            bIsSucceed = profileGroupRegister.Read(ref destinationGroupIndex);
            profileGroupRegister.Dispose();
            return bIsSucceed;
        }

        /// <summary>
        /// Runs the fan test operation.
        /// </summary>
        /// <param name="sourceDeviceInfo">The source device information.</param>
        /// <param name="sourceProfileGroupIndex">The source profile group index.</param>
        /// <param name="targetFanHubAdjacentSpeed">The target fan setting.</param>
        /// <param name="bSwitchFanIndex">if set to <c>true</c> [b switch fan index].</param>
        /// <param name="targetDifferent">The target different.</param>
        /// <param name="upperPwmPercetage">The upper PWM percetage.</param>
        /// <param name="pbFoundInTestRun">if set to <c>true</c> [pb found in test run].</param>
        /// <param name="pNewPwmPercetage">The p new PWM percetage.</param>
        private void FanTestRunOperation(FanHubDeviceInfo sourceDeviceInfo,
            UInt32 sourceProfileGroupIndex, FanHubAdjacentSpeed targetFanHubAdjacentSpeed,
            bool bSwitchFanIndex, float targetDifferent, float upperPwmPercetage,
            out bool pbFoundInTestRun, out float pNewPwmPercetage)
        {
            // Pushes the fixed-mode template for the starting duty cycle to the hub, then applies
            // each duty cycle from upperPwmPercetage down to 0 in 1-percent steps, waiting 2 s and
            // measuring after each. The first step whose reading is within targetDifferent of the
            // target is returned as found.
            float readRPM = 0f;
            float differentRPM = 0f;
            SmartFanControlConfig lowerBoundDefaultRPMFixedModeProfile = null;
            int lowerBoundPwmValue = 0;
            FanControlConfig currentHIDProfile = null;

            int temperatureInputSelection = 0;

            pbFoundInTestRun = false;
            pNewPwmPercetage = 0;

            lowerBoundPwmValue = Convert.ToInt32(SmartFanDutyCycleConverter.ToPwm(255f, upperPwmPercetage));
            SmartFanMultiCurveConfigProfileModulator profileModulator = new SmartFanMultiCurveConfigProfileModulator();
            profileModulator.GetRPMFixedModeProfile(lowerBoundPwmValue, out lowerBoundDefaultRPMFixedModeProfile);

            // The live setting uses the temperature input of the stored profile; -1 means it could
            // not be read, and the search is skipped with found left false.
            RetrieveTemperatureInIndexFromProfile(sourceDeviceInfo, sourceProfileGroupIndex, targetFanHubAdjacentSpeed.FanControlIndex, out temperatureInputSelection);
            if (temperatureInputSelection == -1) return;

            currentHIDProfile = new FanControlConfig();
            // The converted HID setting is pushed through Set; if the hub rejects it, the search
            // ends before any stepping.
            HIDDataConverter.To(lowerBoundDefaultRPMFixedModeProfile, temperatureInputSelection, ref currentHIDProfile);

            //Set and update SmartFan server immediately.
            if (!this.m_fanControlHubManager.Set(targetFanHubAdjacentSpeed.FanControlIndex, currentHIDProfile))
                return;

            // A pass from 60 percent takes up to 61 steps of about 2 s each, roughly two minutes,
            // and DoWork may run three passes. The counter is a float, so a start of 37.5 would
            // test 37.5, 36.5 and so on down to 0.5.
            for (float readDutyCyclePercetage = upperPwmPercetage; readDutyCyclePercetage >= 0; readDutyCyclePercetage--)
            {
                lowerBoundPwmValue = Convert.ToInt32(SmartFanDutyCycleConverter.ToPwm(255f, readDutyCyclePercetage));
                profileModulator = new SmartFanMultiCurveConfigProfileModulator();
                profileModulator.GetRPMFixedModeProfile(lowerBoundPwmValue, out lowerBoundDefaultRPMFixedModeProfile);

                HIDDataConverter.To(lowerBoundDefaultRPMFixedModeProfile, temperatureInputSelection, ref currentHIDProfile);
                this.m_fanControlHubManager.Set(targetFanHubAdjacentSpeed.FanControlIndex, currentHIDProfile);
                Thread.Sleep(VAL_MAX_WAIT_TIME);

                // Retrieve current fan speed of fan control
                RetrieveFanSpeed(targetFanHubAdjacentSpeed.FanControlIndex, out readRPM);
                // A positive difference means the fan is below the target. With target 1200 and
                // tolerance 100, a reading of 1350 gives -150 and the search goes on, while 1280
                // gives -80 and that duty cycle is returned.
                differentRPM = targetFanHubAdjacentSpeed.FanSpeed - readRPM;

                System.Console.WriteLine(
                    "  Fan#{0} DutyCycle = {1} %, curDiff = {2}({3} - {4})",
                    targetFanHubAdjacentSpeed.FanControlIndex,
                    readDutyCyclePercetage,
                    Math.Abs(differentRPM),
                    readRPM,
                    targetFanHubAdjacentSpeed.FanSpeed);

                if (Math.Abs(differentRPM) <= targetDifferent)
                {
                    pbFoundInTestRun = true;
                    pNewPwmPercetage = readDutyCyclePercetage;
                    System.Console.WriteLine(
                        "  Fan#{0} DutyCycle = {1} %", targetFanHubAdjacentSpeed.FanControlIndex, readDutyCyclePercetage);
                    return;
                }
                // A reading below the target, or a zero reading while a nonzero speed is wanted,
                // ends the pass unfound. Because the tolerance test runs first, with target 1200
                // and tolerance 100 this break is reached only for readings under 1100.
                if ((targetFanHubAdjacentSpeed.FanSpeed != 0 && readRPM == 0) || readRPM < targetFanHubAdjacentSpeed.FanSpeed)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the given duty cycle to the channel at once as a fixed-mode HID setting using
        /// the stored profile's temperature input. There is no wait and no RPM check, the result of
        /// Set is not examined, and a temperature input of -1 leaves the hub unchanged.
        /// </summary>
        private void StopFanOperation(FanHubDeviceInfo sourceDeviceInfo,
            uint sourceProfileGroupIndex, FanHubAdjacentSpeed targetFanHubAdjacentSpeed, float upperPwmPercetage)
        {
            SmartFanControlConfig lowerBoundDefaultRPMFixedModeProfile = null;
            float lowerBoundPwmValue = 0f;
            FanControlConfig currentHIDProfile = null;
            int temperatureInputSelection = 0;

            System.Console.WriteLine("StopFanOperation enter");
            System.Console.WriteLine("  Fan#{0} DutyCycle = {1}%", targetFanHubAdjacentSpeed.FanControlIndex, upperPwmPercetage);
            lowerBoundPwmValue = SmartFanDutyCycleConverter.ToPwm(255f, upperPwmPercetage);
            SmartFanMultiCurveConfigProfileModulator profileModulator = new SmartFanMultiCurveConfigProfileModulator();
            profileModulator.GetRPMFixedModeProfile(Convert.ToInt32(lowerBoundPwmValue), out lowerBoundDefaultRPMFixedModeProfile);

            RetrieveTemperatureInIndexFromProfile(sourceDeviceInfo, sourceProfileGroupIndex, targetFanHubAdjacentSpeed.FanControlIndex, out temperatureInputSelection);
            if (temperatureInputSelection == -1) return;

            currentHIDProfile = new FanControlConfig();
            HIDDataConverter.To(lowerBoundDefaultRPMFixedModeProfile, temperatureInputSelection, ref currentHIDProfile);
            this.m_fanControlHubManager.Set(targetFanHubAdjacentSpeed.FanControlIndex, currentHIDProfile);
        }


    }
}
