using System;

namespace Norrano.EnvironmentControl.Common
{
    /// <summary>
    /// Kinds of product devices. Several kinds can be combined, e.g. the external temperature
    /// sources a profile uses (Motherboard | DigitalIO).
    /// </summary>
    [Flags]
    public enum ProductDeviceTypes
    {
        /// <summary>No device.</summary>
        None = 0x0,

        /// <summary>USB fan hub.</summary>
        FanHub = 0x1,

        /// <summary>The motherboard (its sensor chip and CPU).</summary>
        Motherboard = 0x2,

        /// <summary>External digital I/O device (e.g. graphics card).</summary>
        DigitalIO = 0x4,

        /// <summary>The device's own built-in sensors.</summary>
        Builtin = 0x8,

        /// <summary>Sensor hub.</summary>
        SensorHub = 0x10,

        /// <summary>Wireless cooler.</summary>
        WirelessCooler = 0x20,
    }
}
