/*
 * Stand-in for a USB hub behind its hub interface path. It answers the hub information and port
 * connector requests from the HubPort elements of its device in the machine file: a port's
 * companions, one an element, in the order they stand.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

using NativeIO;

namespace Devices
{
    class UsbHub
    {
        static readonly int IOCTL_USB_GET_HUB_INFORMATION_EX = Ioctl.CTL_CODE(FILE_DEVICE.UNKNOWN, 277, METHOD.BUFFERED, FILE.ANY_ACCESS);

        static readonly int IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES = Ioctl.CTL_CODE(FILE_DEVICE.UNKNOWN, 278, METHOD.BUFFERED, FILE.ANY_ACCESS);

        /// <summary>
        /// USB_PORT_CONNECTOR_PROPERTIES: ConnectionIndex at 0, CompanionIndex at 12 and
        /// CompanionPortNumber at 14; the companion hub's name follows the record.
        /// </summary>
        const int PortConnectorPropertiesSize = 16;

        readonly XElement[] _hubPorts;

        public UsbHub(XElement device)
        {
            _hubPorts = device.Elements("HubPort").ToArray();
        }

        public bool DeviceIoControl(int ioctl, HGlobal input, HGlobal output)
        {
            if (ioctl == IOCTL_USB_GET_HUB_INFORMATION_EX)
            {
                // USB_HUB_INFORMATION_EX: HighestPortNumber follows the four-byte hub type.
                Marshal.WriteInt16(output.Handle, 4, (short)_hubPorts.Select(hubPort => (int)hubPort.Attribute("Number")).DefaultIfEmpty().Max());
                return true;
            }

            if (ioctl == IOCTL_USB_GET_PORT_CONNECTOR_PROPERTIES)
            {
                var connectionIndex = Marshal.ReadInt32(input.Handle, 0);
                var companion = _hubPorts.Where(hubPort => (int)hubPort.Attribute("Number") == connectionIndex)
                                         .ElementAtOrDefault(Marshal.ReadInt16(input.Handle, 12));

                Marshal.WriteInt16(output.Handle, 14, (short)((int?)companion?.Attribute("CompanionPort") ?? 0));
                if (companion != null)
                {
                    var name = Encoding.Unicode.GetBytes((string)companion.Attribute("Companion") + "\0");
                    Marshal.Copy(name, 0, output.Handle + PortConnectorPropertiesSize, name.Length);
                }

                return true;
            }

            return false;
        }
    }
}
