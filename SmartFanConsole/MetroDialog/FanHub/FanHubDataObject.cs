using System;
using Norrano.Metro.SmartFan.CoolingDevice.Fan;

namespace SmartFanConsole.MetroDialog.FanHub
{
    /// <summary>
    /// 
    /// </summary>
    public class FanHubAdjacentSpeed
        : IEquatable<FanHubAdjacentSpeed>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FanHubAdjacentSpeed"/> class.
        /// </summary>
        public FanHubAdjacentSpeed()
        {
            // Instances are compared by value through Equals; Clone copies all three fields, so
            // the two must be kept in step when fields are added.
            this.DeviceSequenceID = 0;
            this.FanControlIndex = 0;
            this.FanSpeed = 0;
        }

        /// <summary>
        ///  Gets or sets the device sequence identifier.
        /// </summary>
        /// <value>
        /// The device sequence identifier.
        /// </value>
        public uint DeviceSequenceID
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the index of the fan control.
        /// </summary>
        /// <value>
        /// The index of the fan control.
        /// </value>
        public int FanControlIndex
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the fan speed.
        /// </summary>
        /// <value>
        /// The fan speed.
        /// </value>
        public float FanSpeed
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            return new FanHubAdjacentSpeed()
                {
                    DeviceSequenceID = this.DeviceSequenceID,
                    FanControlIndex = this.FanControlIndex,
                    FanSpeed = this.FanSpeed,
                };
        }

        #region IEquatable<FanHubAdjacentSpeed> 成員

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(FanHubAdjacentSpeed other)
        {
            bool bIsSucceed = false;

            // other is not checked for null, so passing null throws.
            if (this.DeviceSequenceID != other.DeviceSequenceID)
                return bIsSucceed;

            if (this.FanControlIndex != other.FanControlIndex)
                return bIsSucceed;

            // FanSpeed is compared exactly as a float, so values that differ only by rounding are
            // not equal.
            if (this.FanSpeed != other.FanSpeed)
                return bIsSucceed;

            bIsSucceed = true;
            return bIsSucceed;
        }

        #endregion
    }

    /// <summary>
    /// 
    /// </summary>
    public class FanHubEasyProfileConfig 
        : IEquatable<FanHubEasyProfileConfig>     
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FanHubEasyProfileConfig"/> class.
        /// </summary>
        public FanHubEasyProfileConfig()
        {
            this.DeviceSequenceID = 0;
            // Silent is the mode a new instance starts with.
            this.Mode = SmartFanBasicModes.Silent;
        }

        /// <summary>
        ///  Gets or sets the device sequence identifier.
        /// </summary>
        /// <value>
        /// The device sequence identifier.
        /// </value>
        public uint DeviceSequenceID
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public SmartFanBasicModes Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public virtual object Clone()
        {
            return new FanHubEasyProfileConfig()
            {
                DeviceSequenceID = this.DeviceSequenceID,
                Mode = this.Mode,
            };
        }

        #region IEquatable<FanHubEasyProfileConfig> 成員

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool Equals(FanHubEasyProfileConfig other)
        {
            bool bIsSucceed = false;

            // other is not checked for null, so passing null throws.
            if (this.DeviceSequenceID != other.DeviceSequenceID)
                return bIsSucceed;

            if (this.Mode != other.Mode)
                return bIsSucceed;
            
            bIsSucceed = true;
            return bIsSucceed;
        }

        #endregion
    }
}
