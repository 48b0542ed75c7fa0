using System;
using System.Collections.Generic;

namespace Norrano.WinRegistry
{
    /// <summary>
    /// Builds the registry paths of the maker's products, relative to a hive:
    /// SOFTWARE\Norrano\&lt;product&gt;[\&lt;subfolder&gt;].
    /// </summary>
    public static class RegistryNorranoKeyPath
    {
        #region Fields

        private const string REG_MAKER_ROOT = "SOFTWARE\\Norrano";

        #endregion

        #region Methods

        /// <summary>
        /// Gives the product's key path; with bIncludeSubfolder the subfolder (which may hold
        /// several levels) is appended below it.
        /// </summary>
        public static string Get(string productName, bool bIncludeSubfolder, string subfolderName)
        {
            string ret = REG_MAKER_ROOT + "\\" + productName;

            if ((true == bIncludeSubfolder) && (false == string.IsNullOrWhiteSpace(subfolderName)))
            {
                ret = ret + "\\" + subfolderName.Trim('\\');
            }

            return ret;
        }

        /// <summary>
        /// Fills the list with the path's cumulative prefixes, parent first: A, A\B, A\B\C.
        /// </summary>
        public static void ToPathList(string path, ref List<string> pathList)
        {
            string current = string.Empty;

            do
            {
                if ((null == pathList) || (true == string.IsNullOrEmpty(path)))
                {
                    break;
                }

                pathList.Clear();
                foreach (string eachPart in path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    current = (0 == current.Length) ? eachPart : (current + "\\" + eachPart);
                    pathList.Add(current);
                }
            } while (false);
        }

        #endregion
    }
}
