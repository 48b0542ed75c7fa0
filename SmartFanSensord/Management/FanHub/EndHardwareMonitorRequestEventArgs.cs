/*
 * Event data carrying a HardwareMonitorUseFlags value, ReturnUseFlag, which starts as None and can
 * be set by any code holding the arguments.
 */
using System;
using Norrano.HardwareMonitor.Hardware;

namespace SmartFanSensord.Management.FanHub
{
    public class EndHardwareMonitorRequestEventArgs : EventArgs
    {
        public EndHardwareMonitorRequestEventArgs()
        {
            this.ReturnUseFlag = HardwareMonitorUseFlags.None;
        }

        public HardwareMonitorUseFlags ReturnUseFlag
        {
            get;
            set;
        }
    }
}
