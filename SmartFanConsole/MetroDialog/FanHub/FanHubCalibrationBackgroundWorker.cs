/*
 * Measures, on a background thread, each hub fan's RPM at duty cycles from 100 down to 0 percent
 * in 10-percent steps and saves the readings as that fan's calibration data. DoWork drives all
 * channels together, waits a hold time from the stored calibration preferences, reads every fan
 * sensor and records one duty-cycle and RPM pair per fan, reporting progress as it goes. The
 * readings are then corrected and, unless cancelled, written per fan, or deleted for a fan that
 * read no speed. All channels are set back to PWM 0 at the end, even on error.
 */
namespace SmartFanConsole.MetroDialog.FanHub
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
    using Norrano.EnvironmentControl.Common.HardwareMonitor;
    using Norrano.FanHub.Configuration;
    using Norrano.FanHub.Devices;
    using Norrano.FanHub.HumanInterfaceDevices;

    /// <summary>
    /// 
    /// </summary>
    public class FanHubCalibrationBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// 
        /// </summary>
        private IFanControlHubBase m_fanControlHubManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FanHubCalibrationBackgroundWorker" /> class.
        /// </summary>
        /// <param name="targetFanControlHubManager">The target fan control hub manager.</param>
        /// <param name="targetDeviceSequenceID">The target device sequence identifier.</param>
        public FanHubCalibrationBackgroundWorker(IFanControlHubBase targetFanControlHubManager, uint targetDeviceSequenceID)
        {
            // No argument is needed to start; DoWork calls ReportProgress and checks
            // CancellationPending, so WorkerReportsProgress must be set first, since
            // BackgroundWorker throws on ReportProgress otherwise, and WorkerSupportsCancellation
            // must be set for CancelAsync to work.
            this.m_fanControlHubManager = targetFanControlHubManager;
            this.DeviceSequenceID = targetDeviceSequenceID;

            this.DoWork += this.FanHubCalibrationBackgroundWorker_DoWork;
        }

        /// <summary>
        ///  Gets the device sequence identifier.
        /// </summary>
        /// <value>
        /// The device sequence identifier.
        /// </value>
        public uint DeviceSequenceID
        {
            get;
            private set;
        }

        /// <summary>
        /// Fans the hub calibration background worker do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void FanHubCalibrationBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker pCallerWorker = null;
            FanHubDeviceInfo targetFanControlHubInfo = null;
            UInt32 readSelectedProfileGroup = 0;
            FanHubProfileRegisterCurrent pFanConfigTest = null;
            FanHubSpeedDataRegistry fanSpeedDatRegister = null;

            // Step 2: Setup feature parameters instance
            // Retrieve the SmartFanCalibrationPreferences.dat
            int fanControlCount = (-1);
            // pwmPercetage is the duty cycle of the current step and testHoldRate the progress
            // value; they move in lockstep, so the step at progress r uses 100 minus r percent.
            int pwmPercetage = 0;
            int testHoldThresholdRate = 0;
            int testHoldWaitingTimeDefault = 0;
            int testHoldWaitingTimeEnhancement = 0;
            int testHoldWaitingMilliSeconds = 0;
            List<byte> lstPwmValues = null;
            List<float> currentFanSpeedValues = null;
            int testHoldRate = 0;
            float pwmValue = 0f;
            // A null hub, a non-BackgroundWorker sender, a hub with no fan controls or a disabled
            // hub each end the work before any PWM is sent, and no progress is reported.
            if (this.m_fanControlHubManager == null)
                return;

            pCallerWorker = sender as BackgroundWorker;
            if (pCallerWorker == null)
                return;

            // Start procedure
            if ((this.m_fanControlHubManager == null) || (this.m_fanControlHubManager.FanControlCount == 0) || (!this.m_fanControlHubManager.IsEnable()))
            {
                // Do nothing
                return;
            }
            // Read once, this count sizes every PWM list, the per-fan result collections and the
            // final reset; collection n holds the readings for fan control n.
            fanControlCount = this.m_fanControlHubManager.FanControlCount;

            // Create empty temperature speed data collection
            List<FanSpeedDataCollection> lstFanSpeedDatas = new List<FanSpeedDataCollection>();
            for (int nControlIndex = 0; nControlIndex < fanControlCount; nControlIndex++)
            {
                lstFanSpeedDatas.Add(new FanSpeedDataCollection());
            }

            // << Step 1 >>
            //Retrieve current profile group selection index
            targetFanControlHubInfo = new FanHubDeviceInfo();
            targetFanControlHubInfo.SequenceID = this.DeviceSequenceID;
            targetFanControlHubInfo.VendorID = this.m_fanControlHubManager.Vendor;
            targetFanControlHubInfo.ProductID = this.m_fanControlHubManager.ProductID;
            targetFanControlHubInfo.FanControlCount = (uint)this.m_fanControlHubManager.FanControlCount;
            targetFanControlHubInfo.TemperatureInCount = (uint)this.m_fanControlHubManager.TemperatureInCount;
            // A failed read of the selected group ends the work with no PWM change; the group
            // picks the profiles that may be switched back to smart mode later.
            if (!RetrieveProfileGroupSelection(targetFanControlHubInfo, out readSelectedProfileGroup))
                return;

            // << Step 2 >>
            new FanHubCalibrationPreferences().ReadWaitingTime(ref testHoldThresholdRate,
                ref testHoldWaitingTimeDefault, ref testHoldWaitingTimeEnhancement);

            try
            {
                // Both registry objects stay open for the whole run and are disposed in the
                // finally block.
                pFanConfigTest = new FanHubProfileRegisterCurrent(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, targetFanControlHubInfo, readSelectedProfileGroup, false);
                fanSpeedDatRegister = new FanHubSpeedDataRegistry(FanHubDeviceInfoConverter.ProductName, FanHubDeviceInfoConverter.DeviceName, targetFanControlHubInfo);
                pwmPercetage = 100;

                lstPwmValues = new List<byte>();
                currentFanSpeedValues = new List<float>();

                // 1: 0% acoustic noise
                // 255: 100% acoustic noise
                testHoldRate = 0;
                // Eleven steps at progress 0, 10 through 100 with duty cycles 100, 90 through 0.
                // After the 0-percent step the duty cycle drops to -10 and the break below ends
                // the loop, so testHoldRate stays 100 after a full run.
                for (; testHoldRate <= 100; testHoldRate = testHoldRate + 10)
                {
                    // Cancellation is checked only at the start of a step, so a request waits for
                    // the current hold and reading to finish; readings taken so far are still
                    // corrected but not saved.
                    if (pCallerWorker.CancellationPending)
                    {
                        break;
                    }

                    if (lstPwmValues.Count > 0)
                        lstPwmValues.Clear();
                    for (int nControlIndex = 0; nControlIndex < fanControlCount; nControlIndex++)
                    {
                        // Every channel gets the same byte. 0 percent is sent as 1 and 100 percent
                        // as 0xff; other steps are scaled by 2.55, so 80 percent gives about 204.
                        if (pwmPercetage == 0)
                            lstPwmValues.Add(1);
                        else if (pwmPercetage == 100)
                            lstPwmValues.Add(0xff);
                        else
                        {
                            pwmValue = pwmPercetage * 2.55f;
                            lstPwmValues.Add(Convert.ToByte(pwmValue));
                        }
                    }
                    this.m_fanControlHubManager.SetFanPWM(lstPwmValues);
                    // Progress is reported right after the PWM is sent and before the hold.
                    pCallerWorker.ReportProgress(testHoldRate);
                    // The first, full-speed step holds for a fixed five seconds so the fans can
                    // settle. Steps up to testHoldThresholdRate use the default hold; later, slower
                    // steps use the enhancement hold.
                    if (testHoldRate >= 0 && testHoldRate <= testHoldThresholdRate)
                    {
                        if (pwmPercetage == 100)
                        {
                            testHoldWaitingMilliSeconds = 5 * 1000;
                        }
                        else
                        {
                            testHoldWaitingMilliSeconds = testHoldWaitingTimeDefault;
                        }
                    }
                    else
                    {
                        testHoldWaitingMilliSeconds = testHoldWaitingTimeEnhancement;
                    }
                    Thread.Sleep(testHoldWaitingMilliSeconds);
                    // Readings come from every Fan-type sensor in the order the hub returns them,
                    // and the nth reading is filed under fan control n.
                    RetrieveFanSpeed(ref currentFanSpeedValues);

                    // << Step 6 >>
                    // Read current rpm of fan control and store into target dat file
                    for (int nControlIndex = 0; nControlIndex < currentFanSpeedValues.Count; nControlIndex++)
                    {
                        FanSpeedData currentPwmRpmInCollection = new FanSpeedData();
                        currentPwmRpmInCollection.PwmPercetage = pwmPercetage;

                        // Each RPM is rounded to a whole number before it is stored beside the
                        // step's duty cycle.
                        currentPwmRpmInCollection.RPM = (float)Math.Round(currentFanSpeedValues[nControlIndex]);

                        Console.WriteLine("[Fan#{0} {1}] {2} = {3}", nControlIndex, testHoldRate, currentPwmRpmInCollection.PwmPercetage, currentPwmRpmInCollection.RPM);
                         lstFanSpeedDatas[nControlIndex].Add(currentPwmRpmInCollection);
                    }

                    pwmPercetage = pwmPercetage - 10;
                    if (pwmPercetage < 0)
                    {
                        break;
                    }
                }

                // Adjust to be the correct value
                for (int nControlIndex = 0; nControlIndex < fanControlCount; nControlIndex++)
                {
                    FanSpeedDataCollection pFanSpeedDatas = null;
                    pFanSpeedDatas = lstFanSpeedDatas[nControlIndex];
                    // Each fan's collection is passed by reference to
                    // FanSpeedDataCorrection.Adjust, which may change it before anything is saved;
                    // empty collections are skipped.
                    AdjustTestResult(nControlIndex, ref pFanSpeedDatas);
                }
                // Setting e.Cancel lets RunWorkerCompleted see Cancelled; on cancel no calibration
                // file is written or deleted.
                e.Cancel = pCallerWorker.CancellationPending;
                if (!e.Cancel)
                {
                    for (int nControlIndex = 0; nControlIndex < lstFanSpeedDatas.Count; nControlIndex++)
                    {
                        // The test report indicates that current system does not support the test.
                        if (lstFanSpeedDatas[nControlIndex].Count == 0 || lstFanSpeedDatas[nControlIndex][0].RPM == 0)
                        {
                            // Only a profile in fixed mode is switched to smart mode; profiles in
                            // other modes are left untouched.
                            SmartFanMultiCurveConfig pSmartFan_ProfileConfig = new SmartFanMultiCurveConfig();
                            pFanConfigTest.Read(nControlIndex, ref pSmartFan_ProfileConfig);
                            if (pSmartFan_ProfileConfig.Mode == FanConfigMode.FixedMode)
                            {
                                pSmartFan_ProfileConfig.Mode = FanConfigMode.SmartMode;
                                pFanConfigTest.Write(nControlIndex, pSmartFan_ProfileConfig);
                            }

                            // Delete the dat file to prevent from being loaded accidentally.
                            fanSpeedDatRegister.Delete(nControlIndex);
                            continue;
                        }

                        // Step 5: Write test result into target dat file
                        // << Step 5 >> Write target dat file
                        fanSpeedDatRegister.Write(nControlIndex, lstFanSpeedDatas[nControlIndex].ToList<FanSpeedData>());
                    }
                }
            }
            catch
            {
                // Exceptions are rethrown unchanged after the finally block runs, so the
                // BackgroundWorker passes them to RunWorkerCompleted as Error.
                throw;
            }
            finally
            {
                if (pFanConfigTest != null)
                {
                    pFanConfigTest.Dispose();
                }

                if (fanSpeedDatRegister != null)
                {
                    fanSpeedDatRegister.Dispose();
                }

                // Recover all PWM controllers
                lstPwmValues = new List<byte>();
                // This reset runs after a normal run, a cancellation or an exception, sending PWM
                // 0 to every channel.
                for (int nControlIndex = 0; nControlIndex < fanControlCount; nControlIndex++)
                {
                    lstPwmValues.Add(0);
                }
                this.m_fanControlHubManager.SetFanPWM(lstPwmValues);
            }

            // A full run already reported 100 at its last step; when cancellation stopped the loop
            // early, 100 is reported here so progress still ends at 100.
            if (testHoldRate != 100)
                pCallerWorker.ReportProgress(100);
        }


        #region Fan Test Operations

        /// <summary>
        /// Retrieves the current fan speed.
        /// </summary>
        /// <param name="pCurrentFanSpeedValues">The p current fan speed values.</param>
        private void RetrieveFanSpeed(ref List<float> pCurrentFanSpeedValues)
        {
            List<HIDHardwareMonitorData> currentHardwareMonitoredDatas = null;
            // A null list is left as is; otherwise it is emptied first, so a null hub manager
            // leaves it empty and no readings are recorded for that step.
            if (pCurrentFanSpeedValues == null)
                return;

            if (pCurrentFanSpeedValues.Count > 0)
                pCurrentFanSpeedValues.Clear();
            if (this.m_fanControlHubManager == null)
                return;

            currentHardwareMonitoredDatas = new List<HIDHardwareMonitorData>();
            this.m_fanControlHubManager.GetHardwareMonitor(ref currentHardwareMonitoredDatas);
            foreach (HIDHardwareMonitorData targetData in currentHardwareMonitoredDatas)
            {
                if (targetData.Type == SensorTypes.Fan)
                {
                    pCurrentFanSpeedValues.Add(targetData.Value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Adjusts the test result.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="pFanSpeedDatas">The p fan speed datas.</param>
        /// <returns></returns>
        private bool AdjustTestResult(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // Hands a non-empty collection to FanSpeedDataCorrection.Adjust and returns its
            // result; the renew-PWM flag Adjust sets is not passed back. A null or empty
            // collection returns false without a call.
            bool bIsSucceed = false;
            bool bIsRenewPWM = false;
            if (pFanSpeedDatas == null)
                return bIsSucceed;

            if (pFanSpeedDatas.Count == 0)
                return bIsSucceed;

            bIsSucceed = new FanSpeedDataCorrection().Adjust(ref pFanSpeedDatas, ref bIsRenewPWM);

            return bIsSucceed;
        }

        /// <summary>
        /// Rearranges the test result.
        /// </summary>
        /// <param name="fanControlIndex">Index of the fan control.</param>
        /// <param name="pFanSpeedDatas">The p fan speed datas.</param>
        /// <returns></returns>
        private bool RearrangeTestResult(int fanControlIndex, ref FanSpeedDataCollection pFanSpeedDatas)
        {
            // Same guard as AdjustTestResult, but the collection goes to Rearrange4PwmMode
            // instead.
            bool bIsSucceed = false;
            if (pFanSpeedDatas == null)
                return bIsSucceed;

            if (pFanSpeedDatas.Count == 0)
                return bIsSucceed;

            bIsSucceed = new FanSpeedDataCorrection().Rearrange4PwmMode(ref pFanSpeedDatas);

            return bIsSucceed;
        }

        /// <summary>
        /// Retrieves the profile group selection.
        /// </summary>
        /// <param name="sourceDeviceInfo">The source device information.</param>
        /// <param name="destinationGroupIndex">Description index of the destination group.</param>
        /// <returns></returns>
        private bool RetrieveProfileGroupSelection(FanHubDeviceInfo sourceDeviceInfo, out UInt32 destinationGroupIndex)
        {
            // An exception from the register passes up to DoWork, which at that point has not yet
            // sent any PWM.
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
    }
}
