/*
 * Carries a batch of readings to handlers of a data-available event; it stores the list reference
 * it is given, so handlers see any later change to that list.
 */
using System;
using System.Collections.Generic;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace Norrano.HardwareMonitor.Mediator.Hardware
{
    public class HardwareMonitoredDataAvailableEventArgs : EventArgs
    {
        #region Constructors

        public HardwareMonitoredDataAvailableEventArgs(List<HardwareMonitoredData> newData)
        {
            this.NewData = newData;
        }

        #endregion

        #region Properties

        /// <summary>The readings just published.</summary>
        public List<HardwareMonitoredData> NewData { get; private set; }

        #endregion
    }
}
