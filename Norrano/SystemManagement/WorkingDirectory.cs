using System.IO;
using System.Reflection;

namespace Norrano.SystemManagement
{
    /// <summary>
    /// The process's working directory.
    /// </summary>
    public class WorkingDirectory
    {
        #region Methods

        /// <summary>
        /// Makes the folder of the running program the working directory, so files beside it are
        /// found by their relative names.
        /// </summary>
        public bool Change2ExeDirectory()
        {
            bool bRet = false;
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            do
            {
                if (entryAssembly == null)
                {
                    break;
                }

                Directory.SetCurrentDirectory(Path.GetDirectoryName(entryAssembly.Location));
                bRet = true;
            } while (false);

            return bRet;
        }

        /// <summary>
        /// The current working directory.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        #endregion
    }
}
