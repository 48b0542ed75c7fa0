using Microsoft.Win32;
using Norrano.WinRegistry;

namespace Norrano.Metro.SmartFan
{
    /// <summary>
    /// The maker's GUI settings every program shares (skin colour, app theme, board type,
    /// language): string values under HKLM\SOFTWARE\Norrano\Gui.
    /// </summary>
    internal static class GuiSettings
    {
        #region Fields
        private static readonly string m_subkey = RegistryNorranoKeyPath.Get("Gui", false, null);
        #endregion

        #region Methods
        /// <summary>
        /// The value, or null when it is missing or cannot be read.
        /// </summary>
        public static string Read(string valueName)
        {
            string ret = null;
            RegistryKeyHandle registryKeyHandle = new RegistryKeyHandle();

            try
            {
                if (registryKeyHandle.IsValueNameExist(RegistryHive.LocalMachine, m_subkey, valueName))
                {
                    registryKeyHandle.ReadStringValue(RegistryHive.LocalMachine, m_subkey, valueName, out ret);
                }
            }
            catch
            {
                ret = null;
            }

            return ret;
        }
        #endregion
    }
}
