/*
 * Holds one fixed-PWM fan request: the device sequence ID, fan control index and fan speed
 * inherited from FanHubAdjacentSpeed, plus the PWM percentage added here. Clone and Equals both
 * cover exactly these four values, so a clone compares equal to its source.
 */
using System;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

namespace SmartFanConsole.MetroDialog.FanHub
{
    public class FanHubFixedPwm : FanHubAdjacentSpeed, IEquatable<FanHubFixedPwm>
    {
        /********
         * Functions
         ********/
        public FanHubFixedPwm()
        {
            // Every value starts at zero, so two newly built instances compare equal.
            DeviceSequenceID = 0;
            FanControlIndex = 0;
            FanSpeed = 0;
            FanPwmPercetage = 0;
        }

        /********
         * Parameters
         ********/
        public float FanPwmPercetage { get; set; }

        /********
         * Functions
         ********/
        public override System.Object Clone()
        {
            // Copies the four values one by one into a fresh instance.
            FanHubFixedPwm pTargetFixedPwm = new FanHubFixedPwm();
            pTargetFixedPwm.DeviceSequenceID = DeviceSequenceID;
            pTargetFixedPwm.FanControlIndex = FanControlIndex;
            pTargetFixedPwm.FanSpeed = FanSpeed;
            pTargetFixedPwm.FanPwmPercetage = FanPwmPercetage;
            return pTargetFixedPwm;
        }
        /// <summary>
        /// Checks the four values in order and returns false at the first mismatch; the float
        /// percentage is compared exactly, so 50.0 and 50.0001 differ.
        /// </summary>
        public bool Equals(FanHubFixedPwm other)
        {
            bool bReturn = false;

            if (DeviceSequenceID != other.DeviceSequenceID)
                return bReturn;

            if (FanControlIndex != other.FanControlIndex)
                return bReturn;

            if (FanSpeed != other.FanSpeed)
                return bReturn;

            if (FanPwmPercetage != other.FanPwmPercetage)
                return bReturn;

            bReturn = true;
            return bReturn;
        }
    }
}
