namespace Norrano.HardwareMonitor.Mediator.Hardware.GraphicsCard
{
    /// <summary>
    /// Registry channel of the graphics card's readings (see RegHardwareMonitorMediator).
    /// </summary>
    public class RegGraphicsCardMediator : RegHardwareMonitorMediator
    {
        #region Constructors

        /// <param name="sourceName">Product that publishes the readings, e.g. "SmartFanSensord".</param>
        public RegGraphicsCardMediator(string sourceName) : base(sourceName, "GraphicsCard")
        {
        }

        #endregion
    }
}
