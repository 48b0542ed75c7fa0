using System;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Norrano.Shell
{
    /// <summary>
    /// Keeps one instance of a WPF program per session. A second start wakes the first, which
    /// brings its main window to the front, and then ends.
    /// </summary>
    public static class WpfSingleInstance
    {
        #region Fields
        private static Mutex m_instanceMutex;
        private static EventWaitHandle m_activateEvent;
        #endregion

        #region Methods
        /// <summary>
        /// Call at start-up, before the main window is shown.
        /// </summary>
        public static void Make()
        {
            bool bCreatedNew = false;
            string instanceName = "Local\\" + Assembly.GetEntryAssembly().GetName().Name;

            m_instanceMutex = new Mutex(true, instanceName, out bCreatedNew);
            m_activateEvent = new EventWaitHandle(false, EventResetMode.AutoReset, instanceName + ".Activate");

            if (!bCreatedNew)
            {
                // Hand over to the first instance and end this one.
                m_activateEvent.Set();
                Environment.Exit(0);
            }

            ThreadPool.RegisterWaitForSingleObject(m_activateEvent, ActivateEvent_Signaled, null, Timeout.Infinite, false);
        }

        private static void ActivateEvent_Signaled(object state, bool bTimedOut)
        {
            Application app = Application.Current;

            if (app == null)
            {
                return;
            }

            app.Dispatcher.BeginInvoke(new Action(() =>
            {
                Window mainWindow = app.MainWindow;

                if (mainWindow == null)
                {
                    return;
                }

                mainWindow.Show();
                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }
                mainWindow.Activate();
            }));
        }
        #endregion
    }
}
