/*
 * Byte-exact layouts for the hub information reply: the USB 2.0 and USB 3.0 hub descriptors
 * overlaid in one union, preceded by the hub type and highest port number. Pack = 1 removes
 * padding, so each field sits directly after the previous one.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
    /// <summary>
    /// Twelve bytes in total; because of Pack = 1, wHubCharacteristics sits at offset 3, not 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct USB_30_HUB_DESCRIPTOR
    {
        public byte bLength; /* Descriptor length */
        public byte bDescriptorType; /* Descriptor type, value: 0x2A */
        public byte bNumberOfPorts; /* Number of downstream ports */
        public short wHubCharacteristics; /* Same as USB 2.0 hub descriptor */
        public byte bPowerOnToPowerGood;
        public byte bHubControlCurrent;
        public byte bHubHdrDecLat;
        public short wHubDelay;
        /// <summary>
        /// A two-byte field here, while the USB 2.0 layout uses one byte per mask entry.
        /// </summary>
        public short DeviceRemovable;
    }

    /// <summary>
    /// 71 bytes: three bytes, the two-byte characteristics word at offset 3, two more bytes, then
    /// 64 mask bytes at offsets 7 to 70.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct USB_HUB_DESCRIPTOR
    {
        public byte bDescriptorLength;
        public byte bDescriptorType;
        public byte bNumberOfPorts;
        public short wHubCharacteristics;
        public byte bPowerOnToPowerGood;
        public byte bHubControlCurrent;
        /// <summary>
        /// The 64 mask bytes are separate fields, so the struct has a fixed size without a
        /// marshalled array attribute.
        /// </summary>
        public byte bRemoveAndPowerMask0;
        public byte bRemoveAndPowerMask1;
        public byte bRemoveAndPowerMask2;
        public byte bRemoveAndPowerMask3;
        public byte bRemoveAndPowerMask4;
        public byte bRemoveAndPowerMask5;
        public byte bRemoveAndPowerMask6;
        public byte bRemoveAndPowerMask7;
        public byte bRemoveAndPowerMask8;
        public byte bRemoveAndPowerMask9;
        public byte bRemoveAndPowerMask10;
        public byte bRemoveAndPowerMask11;
        public byte bRemoveAndPowerMask12;
        public byte bRemoveAndPowerMask13;
        public byte bRemoveAndPowerMask14;
        public byte bRemoveAndPowerMask15;
        public byte bRemoveAndPowerMask16;
        public byte bRemoveAndPowerMask17;
        public byte bRemoveAndPowerMask18;
        public byte bRemoveAndPowerMask19;
        public byte bRemoveAndPowerMask20;
        public byte bRemoveAndPowerMask21;
        public byte bRemoveAndPowerMask22;
        public byte bRemoveAndPowerMask23;
        public byte bRemoveAndPowerMask24;
        public byte bRemoveAndPowerMask25;
        public byte bRemoveAndPowerMask26;
        public byte bRemoveAndPowerMask27;
        public byte bRemoveAndPowerMask28;
        public byte bRemoveAndPowerMask29;
        public byte bRemoveAndPowerMask30;
        public byte bRemoveAndPowerMask31;
        public byte bRemoveAndPowerMask32;
        public byte bRemoveAndPowerMask33;
        public byte bRemoveAndPowerMask34;
        public byte bRemoveAndPowerMask35;
        public byte bRemoveAndPowerMask36;
        public byte bRemoveAndPowerMask37;
        public byte bRemoveAndPowerMask38;
        public byte bRemoveAndPowerMask39;
        public byte bRemoveAndPowerMask40;
        public byte bRemoveAndPowerMask41;
        public byte bRemoveAndPowerMask42;
        public byte bRemoveAndPowerMask43;
        public byte bRemoveAndPowerMask44;
        public byte bRemoveAndPowerMask45;
        public byte bRemoveAndPowerMask46;
        public byte bRemoveAndPowerMask47;
        public byte bRemoveAndPowerMask48;
        public byte bRemoveAndPowerMask49;
        public byte bRemoveAndPowerMask50;
        public byte bRemoveAndPowerMask51;
        public byte bRemoveAndPowerMask52;
        public byte bRemoveAndPowerMask53;
        public byte bRemoveAndPowerMask54;
        public byte bRemoveAndPowerMask55;
        public byte bRemoveAndPowerMask56;
        public byte bRemoveAndPowerMask57;
        public byte bRemoveAndPowerMask58;
        public byte bRemoveAndPowerMask59;
        public byte bRemoveAndPowerMask60;
        public byte bRemoveAndPowerMask61;
        public byte bRemoveAndPowerMask62;
        public byte bRemoveAndPowerMask63;
    }

    /// <summary>
    /// Both views start at offset 0, so the union is as large as the 71-byte USB 2.0 layout, and
    /// the 12-byte USB 3.0 view reads its first bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    struct USB_HUB_DESCRIPTOR_UNION
    {
        [FieldOffset(0)]
        public USB_HUB_DESCRIPTOR HubDescriptor;

        [FieldOffset(0)]
        public USB_30_HUB_DESCRIPTOR Hub30Descriptor;
    };

    /// <summary>
    /// Has no StructLayout attribute, so it takes the default sequential layout and packing rather
    /// than Pack = 1.
    /// </summary>
    struct USB_HUB_INFORMATION_EX
    {
        /// <summary>
        /// An int-based enum, so this field takes four bytes.
        /// </summary>
        public USB_HUB_TYPE HubType;
        public short HighestPortNumber;
        public USB_HUB_DESCRIPTOR_UNION Descriptor;
    }
}
