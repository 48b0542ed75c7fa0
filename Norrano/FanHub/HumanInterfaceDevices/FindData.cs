using System.Collections.Generic;
using Norrano.EnvironmentControl.Common.HardwareMonitor;

namespace Norrano.FanHub.HumanInterfaceDevices
{
    /// <summary>
    /// Looks readings up.
    /// </summary>
    public static class FindData
    {
        #region Methods

        /// <summary>
        /// Position of the first reading of that type and title; -1 when none.
        /// </summary>
        public static int IndexOf(List<HIDHardwareMonitorData> datas, SensorTypes type, string title)
        {
            return datas.FindIndex(a => a.Type == type && a.Title == title);
        }

        #endregion
    }
}
