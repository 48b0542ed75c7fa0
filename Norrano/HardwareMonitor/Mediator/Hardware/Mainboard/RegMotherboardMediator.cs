namespace Norrano.HardwareMonitor.Mediator.Hardware.Mainboard
{
    /// <summary>
    /// Registry channel of the motherboard's readings (see RegHardwareMonitorMediator).
    /// </summary>
    public class RegMotherboardMediator : RegHardwareMonitorMediator
    {
        #region Constructors

        /// <param name="sourceName">Product that publishes the readings, e.g. "SmartFanSensord".</param>
        public RegMotherboardMediator(string sourceName) : base(sourceName, "Motherboard")
        {
        }

        #endregion
    }
}
