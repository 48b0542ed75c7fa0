/*
 * Event data holding a list of HardwareMonitoredData entries; the list starts empty rather than
 * null, unless Data is later reassigned.
 */
using System;
using System.Collections.Generic;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace SmartFanSensord.Management.Motherboard
{
    public class HardwareMonitorDataAvailableEventArgs : EventArgs
    {
        public HardwareMonitorDataAvailableEventArgs()
        {
            this.Data = new List<HardwareMonitoredData>();
        }

        public List<HardwareMonitoredData> Data
        {
            get;
            set;
        }
    }
}
