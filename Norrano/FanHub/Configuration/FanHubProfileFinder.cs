using System.Collections.Generic;

namespace Norrano.FanHub.Configuration
{
    public static class FanHubProfileFinder
    {
        #region Methods

        /// <summary>
        /// Position of the reader opened for the hub with that sequence index, or -1; null
        /// entries are passed over.
        /// </summary>
        public static int IndexOf(List<FanHubProfileRegisterCurrent> readers, uint deviceSequenceID)
        {
            return readers.FindIndex(eachReader => (null != eachReader) && (eachReader.DeviceInfo.SequenceID == deviceSequenceID));
        }

        #endregion
    }
}
