/*
 * Reply layout for a port connector query: a packed 16-byte record whose properties field is a bit
 * set.
 */
using System;
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct USB_PORT_CONNECTOR_PROPERTIES
    {
        public int ConnectionIndex;
        public int ActualLength;
        public USB_PORT_PROPERTIES UsbPortProperties;
        public short CompanionIndex;
        public short CompanionPortNumber;
    }

    /// <summary>
    /// Bits combine; for example 0x9 is a user-connectable Type-C port.
    /// </summary>
    [Flags]
    enum USB_PORT_PROPERTIES
    {
        PortIsUserConnectable = 0x00000001,
        PortIsDebugCapable = 0x00000002,
        PortHasMultipleCompanions = 0x00000004,
        PortConnectorIsTypeC = 0x00000008
    }
}
