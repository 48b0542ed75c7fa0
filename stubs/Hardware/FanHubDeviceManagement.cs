// Stands in for the USB HID enumeration of the fan hubs: SMARTFAN_HUB_COUNT simulated hubs (default 1, 0 for none) are attached.
using System;
using System.Collections.Generic;

namespace Norrano.FanHub.Devices
{
    /// <summary>
    /// Finds the attached fan hubs. Hub i stays the same object while it stays attached, so it
    /// keeps what it was told across rescans.
    /// </summary>
    public class FanHubDeviceManagement
    {
        #region Fields

        private const string ENV_HUB_COUNT = "SMARTFAN_HUB_COUNT";
        private const int VAL_DEFAULT_HUB_COUNT = 1;

        private static readonly FanHubDeviceManagement m_instance = new FanHubDeviceManagement();

        private readonly List<IFanControlHubBase> m_devices = new List<IFanControlHubBase>();
        private readonly object m_locker = new object();

        #endregion

        #region Properties

        public static FanHubDeviceManagement Instance
        {
            get { return m_instance; }
        }

        #endregion

        #region Constructors

        private FanHubDeviceManagement()
        {
        }

        #endregion

        #region Methods

        public bool IsAnyDeviceConnect()
        {
            lock (m_locker)
            {
                Scan();
                return m_devices.Count > 0;
            }
        }

        /// <summary>
        /// Adds the attached hubs to the list, in a stable order (list index = device sequence index).
        /// </summary>
        public bool Get(ref List<IFanControlHubBase> devices)
        {
            lock (m_locker)
            {
                Scan();
                devices.AddRange(m_devices);
                return m_devices.Count > 0;
            }
        }

        /// <summary>
        /// Attaches or detaches hubs at the end of the list until SMARTFAN_HUB_COUNT are attached.
        /// </summary>
        private void Scan()
        {
            int hubCount = VAL_DEFAULT_HUB_COUNT;

            if (!int.TryParse(Environment.GetEnvironmentVariable(ENV_HUB_COUNT), out hubCount))
            {
                hubCount = VAL_DEFAULT_HUB_COUNT;
            }

            while (m_devices.Count < hubCount)
            {
                m_devices.Add(new FanControlHub(m_devices.Count));
            }

            if (m_devices.Count > hubCount)
            {
                m_devices.RemoveRange(Math.Max(hubCount, 0), m_devices.Count - Math.Max(hubCount, 0));
            }
        }

        #endregion
    }
}
