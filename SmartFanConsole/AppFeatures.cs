/*
 * Declares two enums: AppFeatures numbers the application's features with explicit values from
 * Unknown = 0 to 6, and SingleInstanceModes starts at NotInited = 0x0, with ForEveryUser following
 * as 1.
 */
using System.Windows;
using System.Windows.Threading;

using Norrano.FanHub.Configuration;
using Norrano.FanHub.Devices;
using Norrano.FanHub.HumanInterfaceDevices;
using Norrano.Shell;
using SmartFanConsole.Features.FanHub;

namespace SmartFanConsole
{
    public enum AppFeatures
    {
        Unknown = 0
        , SystemInformation = 1
        , SmartFanAuto      = 2
        , SmartFanAdvanced  = 3
        , SystemAlert       = 4
        , HardwareMonitorRecorder = 5
        , HardwareMonitor = 6
    }
}

namespace Norrano.Shell
{
    public enum SingleInstanceModes
    {
        NotInited = 0x0
        , ForEveryUser
    }
}
