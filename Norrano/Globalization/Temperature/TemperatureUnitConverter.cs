namespace Norrano.Globalization.Temperature
{
    /// <summary>
    /// Temperature units.
    /// </summary>
    public static class TemperatureUnitConverter
    {
        #region Fields

        /// <summary>Unit label of degrees Celsius.</summary>
        public const string CelsiusUnit = "\u00B0C";

        #endregion
    }
}
