using System;
using System.Reflection;
using System.Threading;

namespace SmartFanSensord
{
    /// <summary>
    /// Start of SmartFanSensord: runs the service until Ctrl+C or SIGTERM, then disposes it.
    /// </summary>
    public static class Program
    {
        #region Fields

        private const string MONO_POSIX_ASSEMBLY_NAME = "Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";

        #endregion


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
        /// Under Mono, Ctrl+C and SIGTERM reach the program only through Mono.Posix's UnixSignal.
        /// Mono.Posix is Mono's own assembly, so it is loaded here at run time, and the program
        /// builds where Mono is not installed.
        /// </summary>
        private static void WaitForUnixSignal()
        {
            Assembly monoPosix = Assembly.Load(MONO_POSIX_ASSEMBLY_NAME);
            Type unixSignalType = monoPosix.GetType("Mono.Unix.UnixSignal", true);
            Type signumType = monoPosix.GetType("Mono.Unix.Native.Signum", true);
            Array stopSignals = Array.CreateInstance(unixSignalType, 2);

            stopSignals.SetValue(Activator.CreateInstance(unixSignalType, Enum.Parse(signumType, "SIGINT")), 0);
            stopSignals.SetValue(Activator.CreateInstance(unixSignalType, Enum.Parse(signumType, "SIGTERM")), 1);

            unixSignalType.GetMethod("WaitAny", new Type[] { stopSignals.GetType() }).Invoke(null, new object[] { stopSignals });
        }

        #endregion
    }
}
