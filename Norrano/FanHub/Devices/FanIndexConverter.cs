namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// Fan sensors carry the DeviceUUID 0x100 + fan channel index.
    /// </summary>
    public static class FanIndexConverter
    {
        #region Fields

        /// <summary>DeviceUUID of fan channel 0.</summary>
        public const int FanUuidBase = 0x100;

        #endregion

        #region Methods

        /// <summary>
        /// The fan channel index (0-based) of a fan sensor.
        /// </summary>
        public static int UuidToFanIndex(int deviceUuid)
        {
            return deviceUuid & 0xFF;
        }

        #endregion
    }
}
