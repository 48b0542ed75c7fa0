namespace Norrano.EnvironmentControl.Common.CoolingDevice.Fan
{
    /// <summary>
    /// A fan's temperature input selection is one number: 0-63 the motherboard's inputs, 64-127
    /// the hub's own inputs, 128-191 the graphics card's (DigitalIO) inputs, in that order.
    /// </summary>
    public static class SmartFanMultiCurveConfigConverter
    {
        #region Fields

        private const int VAL_INPUT_RANGE = 64;

        #endregion

        #region Methods

        /// <summary>
        /// The selection of input 'index' of a device type; -1 for a type without inputs.
        /// </summary>
        public static int ToTemperatureInputSelection(ProductDeviceTypes deviceType, int index)
        {
            int ret = -1;

            switch (deviceType)
            {
                case ProductDeviceTypes.Motherboard:
                    ret = index;
                    break;
                case ProductDeviceTypes.FanHub:
                    ret = VAL_INPUT_RANGE + index;
                    break;
                case ProductDeviceTypes.DigitalIO:
                    ret = (2 * VAL_INPUT_RANGE) + index;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// The device type that supplies a selection; None when it names no input.
        /// </summary>
        public static ProductDeviceTypes ToProductDeviceType(int temperatureInputSelection)
        {
            ProductDeviceTypes ret = ProductDeviceTypes.None;

            switch (temperatureInputSelection < 0 ? -1 : temperatureInputSelection / VAL_INPUT_RANGE)
            {
                case 0:
                    ret = ProductDeviceTypes.Motherboard;
                    break;
                case 1:
                    ret = ProductDeviceTypes.FanHub;
                    break;
                case 2:
                    ret = ProductDeviceTypes.DigitalIO;
                    break;
            }

            return ret;
        }

        #endregion
    }
}
