using Norrano.HardwareMonitor.Hardware;

namespace Norrano.HardwareMonitor.Mediator.Hardware
{
    public static class HardwareMonitorUseFlagRule
    {
        #region Methods

        /// <summary>
        /// The stored flag after the user interface sets or clears its own bit: the requested
        /// UserInterface bit, with every other user's bit kept from the current flag.
        /// </summary>
        public static void ToByUserInterface(HardwareMonitorUseFlags requestedFlag, HardwareMonitorUseFlags currentFlag, out HardwareMonitorUseFlags destinationFlag)
        {
            destinationFlag = (currentFlag & ~HardwareMonitorUseFlags.UserInterface) | (requestedFlag & HardwareMonitorUseFlags.UserInterface);
        }

        #endregion
    }
}
