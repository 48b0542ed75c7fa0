using System;
using System.Threading;

namespace Norrano.WinRegistry
{
    /// <summary>
    /// Rereads a registry state on a timer and reports when it differs from the last reading, so
    /// one process sees another's writes. The state is any string the read function builds
    /// (null when missing); a failing read counts as null.
    /// </summary>
    internal sealed class RegistryWatchTimer : IDisposable
    {
        #region Fields

        private const double VAL_WATCH_INTERVAL = 1000;

        private readonly object m_locker = new object();
        private readonly Func<string> m_readState;
        private readonly Action<string> m_stateChanged;
        private readonly System.Timers.Timer m_timer;
        private string m_lastState;

        #endregion

        #region Constructors

        /// <summary>
        /// Takes the present state as the starting point and starts watching.
        /// </summary>
        public RegistryWatchTimer(Func<string> readState, Action<string> stateChanged)
        {
            this.m_readState = readState;
            this.m_stateChanged = stateChanged;
            this.m_lastState = ReadState();

            this.m_timer = new System.Timers.Timer(VAL_WATCH_INTERVAL);
            this.m_timer.Elapsed += Timer_Elapsed;
            this.m_timer.Start();
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            this.m_timer.Stop();
            this.m_timer.Dispose();
        }

        private string ReadState()
        {
            string ret = null;

            try
            {
                ret = this.m_readState();
            }
            catch
            {
                ret = null;
            }

            return ret;
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            string newState = null;

            // A tick that finds the previous one still running is skipped.
            if (false == Monitor.TryEnter(this.m_locker))
            {
                return;
            }

            try
            {
                newState = ReadState();
                if (false == string.Equals(newState, this.m_lastState))
                {
                    this.m_lastState = newState;
                    this.m_stateChanged(newState);
                }
            }
            finally
            {
                Monitor.Exit(this.m_locker);
            }
        }

        #endregion
    }
}
