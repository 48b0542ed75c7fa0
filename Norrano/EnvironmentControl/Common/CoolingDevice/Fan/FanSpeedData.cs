using System;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// One calibration point: the fan's speed at a duty cycle.
    /// </summary>
    public class FanSpeedData : ICloneable
    {
        #region Properties

        /// <summary>Duty cycle in percent (0-100).</summary>
        public int PwmPercetage { get; set; }

        /// <summary>Measured fan speed.</summary>
        public float RPM { get; set; }

        #endregion

        #region Methods

        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
