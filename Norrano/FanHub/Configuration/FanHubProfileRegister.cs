/*
 * Stores the curves of one profile group of a hub under LocalMachine, at the hub key plus
 * ProfileGroup<index>. Write serialises one fan's SmartFanMultiCurveConfig as XML into that fan's
 * value. Delete empties the group by deleting each value it lists, and DeleteSubkey removes the
 * group key with everything below it. Every method catches exceptions and returns false.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using Norrano.EnvironmentControl.Common.CoolingDevice.Fan;
using Norrano.WinRegistry;

namespace Norrano.FanHub.Configuration
{
    /// <summary>
    /// The stored curves of one profile group of a hub: one string value per fan ("Fan0",
    /// "Fan1", ...) holding its SmartFanMultiCurveConfig as XML, under ProfileGroup&lt;index&gt;.
    /// </summary>
    public class FanHubProfileRegister
    {
        #region Fields

        private const string REG_SUBKEY_FOLDER_FORMAT = "ProfileGroup{0}";
        private const string REG_NAME_FAN_FORMAT = "Fan{0}";

        private RegistryKeyHandle m_registryKeyHandle = null;

        #endregion

        #region Constructors

        public FanHubProfileRegister(string productName, string deviceName, FanHubDeviceInfo info, uint groupIndex)
        {
            this.m_registryKeyHandle = new RegistryKeyHandle();
            // The invariant culture keeps the index in plain digits: group 2 becomes
            // "ProfileGroup2".
            this.Subkey = FanHubDeviceInfoConverter.ToSubkeyPath(productName,
                                                                 deviceName,
                                                                 info,
                                                                 string.Format(CultureInfo.InvariantCulture, REG_SUBKEY_FOLDER_FORMAT, groupIndex));
        }

        #endregion

        #region Properties

        /// <summary>Key path of the group below LocalMachine.</summary>
        internal string Subkey { get; private set; }

        #endregion

        #region Methods

        public bool Write(int fanControlIndex, SmartFanMultiCurveConfig config)
        {
            bool bRet = false;

            try
            {
                // Overwrites only this fan's value; the values of the other fans in the group are
                // untouched.
                this.m_registryKeyHandle.WriteXmlValue(RegistryHive.LocalMachine, this.Subkey, ToValueName(fanControlIndex), config);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Clears every value of the group; its key stays.
        /// </summary>
        public bool Delete()
        {
            bool bRet = false;
            List<string> valueNames = new List<string>();

            try
            {
                // GetValueNames fills the list through its ref argument.
                this.m_registryKeyHandle.GetValueNames(RegistryHive.LocalMachine, this.Subkey, ref valueNames);
                // If a deletion throws part way, the method returns false and the values already
                // deleted stay deleted.
                foreach (string eachName in valueNames)
                {
                    this.m_registryKeyHandle.DeleteValue(RegistryHive.LocalMachine, this.Subkey, eachName);
                }

                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Removes the group's key.
        /// </summary>
        public bool DeleteSubkey()
        {
            bool bRet = false;

            try
            {
                // Deleting the tree also removes any keys nested below the group.
                this.m_registryKeyHandle.DeleteSubKeyTree(RegistryHive.LocalMachine, this.Subkey);
                bRet = true;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        internal static string ToValueName(int fanControlIndex)
        {
            // Index 0 gives "Fan0"; a negative index is formatted as it is, for example "Fan-1".
            return string.Format(CultureInfo.InvariantCulture, REG_NAME_FAN_FORMAT, fanControlIndex);
        }

        #endregion
    }
}
