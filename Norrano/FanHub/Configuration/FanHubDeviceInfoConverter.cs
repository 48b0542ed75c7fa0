using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// Recognises the hub models this library knows and gives the product and device names
    /// under which their settings are stored.
    /// </summary>
    public static class FanHubDeviceInfoConverter
    {
        #region Fields

        private const uint VAL_VENDOR_ID = 0x2F1D;
        private const uint VAL_PRODUCT_ID = 0x0101;
        private const string VAL_PRODUCT_NAME = "SmartFanHub";
        private const string VAL_DEVICE_NAME = "FanHub2F1D0101";

        #endregion

        #region Properties

        /// <summary>Product folder of the hub converted last.</summary>
        public static string ProductName { get; private set; }

        /// <summary>Device folder of the hub converted last.</summary>
        public static string DeviceName { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Gives a new info object for a known hub model (and sets ProductName and DeviceName for
        /// it), or null for an unknown one.
        /// </summary>
        public static bool To(uint sequenceID, uint vendorID, uint productID, uint fanControlCount, uint temperatureInCount, ref FanHubDeviceInfo info)
        {
            bool bRet = false;

            info = null;
            do
            {
                if ((VAL_VENDOR_ID != vendorID) || (VAL_PRODUCT_ID != productID))
                {
                    break;
                }

                ProductName = VAL_PRODUCT_NAME;
                DeviceName = VAL_DEVICE_NAME;
                info = new FanHubDeviceInfo()
                {
                    SequenceID = sequenceID,
                    VendorID = vendorID,
                    ProductID = productID,
                    FanControlCount = fanControlCount,
                    TemperatureInCount = temperatureInCount
                };
                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// Key path (below LocalMachine) of one hub's settings, optionally with a subfolder.
        /// </summary>
        internal static string ToSubkeyPath(string productName, string deviceName, FanHubDeviceInfo info, string subfolderName)
        {
            string ret = string.Format("{0}\\Hub{1}_{2:X4}_{3:X4}_{4}_{5}",
                                       deviceName,
                                       info.SequenceID,
                                       info.VendorID,
                                       info.ProductID,
                                       info.FanControlCount,
                                       info.TemperatureInCount);

            if (false == string.IsNullOrEmpty(subfolderName))
            {
                ret = ret + "\\" + subfolderName;
            }

            return RegistryNorranoKeyPath.Get(productName, true, ret);
        }

        #endregion
    }
}
