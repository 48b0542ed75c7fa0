using System.Collections.Generic;

namespace Norrano.FanHub.Configuration
{
    public static class FanHubProfileGroupConverter
    {
        #region Methods

        /// <summary>
        /// Position of the group with the given index, or -1 when the list holds none.
        /// </summary>
        public static int IndexOf(List<FanHubProfileGroup> groups, uint groupIndex)
        {
            return groups.FindIndex(eachGroup => eachGroup.Index == groupIndex);
        }

        #endregion
    }
}
