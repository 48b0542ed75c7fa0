using Norrano.EnvironmentControl.Common;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;

namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// Temperature sensors carry a DeviceUUID whose high byte names the source and whose low byte
    /// is the input's index there: 0x2nn the motherboard, 0x3nn the hub's own inputs, 0x4nn the
    /// graphics card.
    /// </summary>
    public static class TemperatureInputIndexConverter
    {
        #region Fields

        /// <summary>DeviceUUID of the motherboard's temperature input 0.</summary>
        public const int MotherboardUuidBase = 0x200;

        /// <summary>DeviceUUID of the hub's temperature input 0.</summary>
        public const int FanHubUuidBase = 0x300;

        /// <summary>DeviceUUID of the graphics card's temperature input 0.</summary>
        public const int DigitalIOUuidBase = 0x400;

        #endregion

        #region Methods

        /// <summary>
        /// The temperature input selection (as stored in a fan's profile) that a sensor stands for.
        /// </summary>
        public static int UuidToTemperatureInputIndex(int deviceUuid)
        {
            ProductDeviceTypes deviceType = ProductDeviceTypes.FanHub;

            switch (deviceUuid & 0xFF00)
            {
                case MotherboardUuidBase:
                    deviceType = ProductDeviceTypes.Motherboard;
                    break;
                case DigitalIOUuidBase:
                    deviceType = ProductDeviceTypes.DigitalIO;
                    break;
            }

            return SmartFanMultiCurveConfigConverter.ToTemperatureInputSelection(deviceType, deviceUuid & 0xFF);
        }

        #endregion
    }
}
