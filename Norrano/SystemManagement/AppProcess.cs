using System.Diagnostics;
using System.IO;

namespace Norrano.SystemManagement
{
    /// <summary>
    /// A program given by its path: whether it runs, and starting it.
    /// </summary>
    public class AppProcess
    {
        #region Fields

        private readonly string m_filePath;

        #endregion

        #region Constructors

        public AppProcess(string filePath)
        {
            m_filePath = filePath;
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when a process of that program runs.
        /// </summary>
        public bool IsProcessExist()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(m_filePath)).Length > 0;
        }

        /// <summary>
        /// Starts the program in its own folder.
        /// </summary>
        public bool Start()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(m_filePath);

            startInfo.WorkingDirectory = Path.GetDirectoryName(m_filePath);
            startInfo.UseShellExecute = false;

            return Process.Start(startInfo) != null;
        }

        #endregion
    }
}
