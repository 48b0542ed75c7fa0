/*
 * Event data carrying a ProductDeviceTypes reference flag, which starts as None until whoever
 * raises the event assigns another value.
 */
using System;
using Norrano.EnvironmentControl.Common;

namespace SmartFanSensord.Management.FanHub
{
    public class BeginHardwareMonitorRequestEventArgs : EventArgs
    {
        public BeginHardwareMonitorRequestEventArgs()
        {
            this.ReferenceFlag = ProductDeviceTypes.None;
        }

        public ProductDeviceTypes ReferenceFlag
        {
            get;
            set;
        }
    }
}
