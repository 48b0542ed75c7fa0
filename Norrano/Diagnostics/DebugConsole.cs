using System;
using System.Diagnostics;

namespace Norrano.Diagnostics
{
    /// <summary>
    /// Writes diagnostics to the standard error stream.
    /// </summary>
    public static class DebugConsole
    {
        #region Methods

        /// <summary>
        /// Logs an exception with its severity.
        /// </summary>
        public static void WriteLine(Exception exception, EventLogEntryType entryType)
        {
            Console.Error.WriteLine("[{0}] {1:yyyy-MM-dd HH:mm:ss} {2}", entryType, DateTime.Now, exception);
        }

        #endregion
    }
}
