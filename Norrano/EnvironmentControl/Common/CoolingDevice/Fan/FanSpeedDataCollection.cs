using System.Collections.ObjectModel;

namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// A fan's calibration table.
    /// </summary>
    public class FanSpeedDataCollection : ObservableCollection<FanSpeedData>
    {
    }
}
