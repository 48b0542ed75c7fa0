using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// A hub's profile groups: one string value per group under ProfileGroupMap, named by the
    /// group index and holding its description.
    /// </summary>
    public class FanHubProfileGroupMapRegister
    {
        #region Fields

        private const string REG_SUBKEY_FOLDER = "ProfileGroupMap";

        private RegistryKeyHandle m_registryKeyHandle = null;
        private string m_subkey = string.Empty;

        #endregion

        #region Constructors

        public FanHubProfileGroupMapRegister(string productName, string deviceName, FanHubDeviceInfo info)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            this.m_subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName, deviceName, info, REG_SUBKEY_FOLDER);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the list's content with the stored groups in index order; false when the map
        /// does not exist or cannot be read.
        /// </summary>
        public bool Read(ref List<FanHubProfileGroup> groups)
        {
            bool bRet = false;
            List<string> valueNames = new List<string>();
            string description = null;

            try
            {
                groups.Clear();
                this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.m_subkey, ref valueNames);
                foreach (string eachName in valueNames)
                {
                    this.m_registryKeyHandle.ReadStringValue(RegistryHive.LocalMachine, this.m_subkey, eachName, out description);
                    groups.Add(new FanHubProfileGroup() { Index = uint.Parse(eachName, CultureInfo.InvariantCulture), Description = description });
                }

                groups.Sort((left, right) => left.Index.CompareTo(right.Index));
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Adds a group and gives back the index it assigned: one above the highest stored index,
        /// or 0 for the first group.
        /// </summary>
        public bool Write(string description, ref uint groupIndex)
        {
            bool bRet = false;
            List<FanHubProfileGroup> groups = new List<FanHubProfileGroup>();
            uint newIndex = 0;

            try
            {
                // A missing map reads as empty.
                Read(ref groups);
                if (0 < groups.Count)
                {
                    newIndex = groups.Max(eachGroup => eachGroup.Index) + 1;
                }

                this.m_registryKeyHandle.WriteStringValue(RegistryHive.LocalMachine, this.m_subkey, newIndex.ToString(CultureInfo.InvariantCulture), description);
                groupIndex = newIndex;
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public bool Delete(uint groupIndex)
        {
            bool bRet = false;

            try
            {
                this.m_registryKeyHandle.DeleteValue(RegistryHive.LocalMachine, this.m_subkey, groupIndex.ToString(CultureInfo.InvariantCulture));
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        #endregion
    }
}
