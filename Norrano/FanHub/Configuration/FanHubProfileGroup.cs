namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// One entry of a hub's profile group map.
    /// </summary>
    public class FanHubProfileGroup
    {
        #region Properties

        public uint Index { get; set; }

        public string Description { get; set; }

        #endregion
    }
}
