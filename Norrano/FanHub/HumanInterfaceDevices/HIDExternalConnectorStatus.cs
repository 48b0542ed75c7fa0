using System;

namespace Norrano.FanHub.HumanInterfaceDevices
{
    /// <summary>
    /// What the hub reports about its connectors.
    /// </summary>
    [Flags]
    public enum HIDExternalConnectorStatus
    {
        /// <summary>The control port is taken; the hub cannot be controlled.</summary>
        ControlPortFull = 0x1,

        /// <summary>The hub has a built-in temperature sensor.</summary>
        BuiltInSensor = 0x4,
    }
}
