namespace Norrano.FanHub.HumanInterfaceDevices
{
    /// <summary>
    /// Firmware status of a fan hub.
    /// </summary>
    public class FanHubFirmwareInfo
    {
        #region Properties

        public HIDExternalConnectorStatus ExternalConnectorStatus { get; set; }

        /// <summary>
        /// True when the firmware's fan control is on.
        /// </summary>
        public bool FanControlStatus { get; set; }

        #endregion
    }
}
