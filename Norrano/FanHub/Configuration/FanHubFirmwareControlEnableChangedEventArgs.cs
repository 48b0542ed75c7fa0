/*
 * Carries the new firmware-control flag to EnableChanged handlers; the value is set once in the
 * constructor and cannot be changed afterwards.
 */
using System;

namespace Norrano.FanHub.Configuration
{
    public class FanHubFirmwareControlEnableChangedEventArgs : EventArgs
    {
        #region Constructors

        public FanHubFirmwareControlEnableChangedEventArgs(bool newEnableFirmwareControlFlag)
        {
            this.NewEnableFirmwareControlFlag = newEnableFirmwareControlFlag;
        }

        #endregion

        #region Properties

        /// <summary>The stored firmware-control flag after the change.</summary>
        public bool NewEnableFirmwareControlFlag { get; private set; }

        #endregion
    }
}
