namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// Fixed attributes of the fan hubs.
    /// </summary>
    public static class FanHubSpecification
    {
        /// <summary>
        /// Attribute values.
        /// </summary>
        public enum Attributes
        {
            /// <summary>Number of PWM steps (0-255).</summary>
            PwmResolution = 256,
        }
    }
}
