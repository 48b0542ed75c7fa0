using System;
using System.Threading;

using Mono.Unix;
using Mono.Unix.Native;

namespace SmartFanSensord
{
    /// <summary>
    /// Start of SmartFanSensord: runs the service until Ctrl+C or SIGTERM, then disposes it.
    /// </summary>
    public static class Program
    {
        #region Methods

        public static int Main(string[] args)
        {
            using (SmartFanSensordService sensordService = new SmartFanSensordService())
            {
                sensordService.Start();
                Console.WriteLine("SmartFanSensord started");

                WaitForStop();
            }

            Console.WriteLine("SmartFanSensord stopped");
            return 0;
        }

        private static void WaitForStop()
        {
            ManualResetEvent stopEvent = null;

            if (Type.GetType("Mono.Runtime") != null)
            {
                WaitForUnixSignal();
                return;
            }

            stopEvent = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopEvent.Set(); };
            stopEvent.WaitOne();
        }

        /// <summary>
        /// Under Mono, Ctrl+C and SIGTERM reach the program only through UnixSignal.
        /// </summary>
        private static void WaitForUnixSignal()
        {
            UnixSignal[] stopSignals = new UnixSignal[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };

            UnixSignal.WaitAny(stopSignals);
        }

        #endregion
    }
}
