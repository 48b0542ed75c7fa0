namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// Identity of one connected hub; all its stored settings are kept under a key built from
    /// these five fields.
    /// </summary>
    public class FanHubDeviceInfo
    {
        #region Properties

        /// <summary>Position of the hub in the device manager's list.</summary>
        public uint SequenceID { get; set; }

        public uint VendorID { get; set; }

        public uint ProductID { get; set; }

        public uint FanControlCount { get; set; }

        public uint TemperatureInCount { get; set; }

        #endregion
    }
}
