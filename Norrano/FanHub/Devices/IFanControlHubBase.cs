using System.Collections.Generic;
using Norrano.FanHub.HumanInterfaceDevices;

namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// One connected USB fan hub.
    /// </summary>
    public interface IFanControlHubBase
    {
        #region Properties

        /// <summary>USB vendor id.</summary>
        uint Vendor { get; }

        /// <summary>USB product id.</summary>
        uint ProductID { get; }

        /// <summary>Number of fan channels.</summary>
        int FanControlCount { get; }

        /// <summary>Number of temperature inputs.</summary>
        int TemperatureInCount { get; }

        /// <summary>True once Initialize has opened the hub.</summary>
        bool IsInitialized { get; }

        #endregion

        #region Methods

        /// <summary>Opens the hub.</summary>
        bool Initialize();

        /// <summary>Reads the firmware status.</summary>
        bool GetInfo(ref FanHubFirmwareInfo info);

        /// <summary>Switches the firmware's fan control on or off.</summary>
        bool Enable(bool enable);

        /// <summary>True when the firmware's fan control is on.</summary>
        bool IsEnable();

        /// <summary>Writes one channel's curve.</summary>
        bool Set(int fanControlIndex, FanControlConfig config);

        /// <summary>Overrides every channel's PWM (one byte per channel, 0xFF full); 0 releases the override.</summary>
        bool SetFanPWM(List<byte> pwms);

        /// <summary>Hands external temperatures (degrees Celsius) to the hub's external inputs.</summary>
        bool SetTemperature(List<int> temperatures);

        /// <summary>Fills the list with the current fan speeds and temperatures.</summary>
        bool GetHardwareMonitor(ref List<HIDHardwareMonitorData> datas);

        #endregion
    }
}
