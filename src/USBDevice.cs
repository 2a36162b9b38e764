/*
 * Represents a unit recognised through USB and gathers the other USB hub devices that belong to
 * it. A candidate must share a hardware ID with a root. It is then accepted if it reports the same
 * physical location as a root, or if its hub path appears among the companion hubs named by the
 * roots' ports. The companion list is rebuilt through device I/O controls on every such check, so
 * each newly claimed hub also contributes its own companions.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using Devices;

using DaldeNor.Native;

using NativeIO;

namespace DaldeNor
{
    internal class USBDevice : IxdefenPortDevice
    {
        /// <summary>
        /// Companion hub names read from the roots' hub ports; they are compared against hub paths
        /// with the "\\?\" prefix removed.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _companionInterfacePaths = new System.Collections.Generic.List<string>();

        public USBDevice(XElement deviceElement, IDevice initialDevice) : base(deviceElement, initialDevice)
        {
        }

        private void UpdateCompanionInterfacePaths()
        {
            _companionInterfacePaths.Clear();

            var physicalDevices = RootDevices.OfType<IPhysicalDevice>();
            foreach (var physicalDevice in physicalDevices)
            {
                // Roots without a USB hub interface contribute nothing.
                var hubInterface = physicalDevice.TryGetInterface(DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB);

                if (hubInterface == null)
                    continue;

                using (var deviceFile = NativeFile.OpenDevice(hubInterface.FilePath, NativeFile.DeviceAccess.None))
                using (var hubInformationEx =
                    HGlobal.Alloc(Marshal.SizeOf<USB_HUB_INFORMATION_EX>())) 
                {
                    // Asks the hub for its extended information to learn the highest port number,
                    // which bounds the port loop below.
                    deviceFile.DeviceIoControl(IoctlUsb.GET_HUB_INFORMATION_EX, hubInformationEx, hubInformationEx);

                    var highestPortNumber = hubInformationEx.PtrToStructure<USB_HUB_INFORMATION_EX>(0).HighestPortNumber;

                    // The 1024 bytes after the structure receive the companion hub's name, which
                    // is read back as a null-terminated UTF-16 string.
                    using (var connectorProperties =
                        HGlobal.Alloc(Marshal.SizeOf<USB_PORT_CONNECTOR_PROPERTIES>() + 1024))
                    {
                        for (var portNumber = 1; portNumber <= highestPortNumber; portNumber++)
                        {
                            var connectorProps = new USB_PORT_CONNECTOR_PROPERTIES()
                            {
                                ConnectionIndex = portNumber,
                                CompanionIndex = 0
                            };

                            connectorProperties.StructureToPtr(connectorProps, 0);

                            // Queries the port at successive companion indexes starting from 0 and
                            // collects one name per call. The loop stops when the port reports a
                            // companion port number of 0.
                            do
                            {
                                deviceFile.DeviceIoControl(IoctlUsb.GET_PORT_CONNECTOR_PROPERTIES, connectorProperties,
                                                           connectorProperties);

                                connectorProps = connectorProperties.PtrToStructure<USB_PORT_CONNECTOR_PROPERTIES>(0);
                                if (connectorProps.CompanionPortNumber != 0)
                                {
                                    var path = Marshal.PtrToStringUni(connectorProperties.Handle +
                                                                           Marshal.SizeOf<USB_PORT_CONNECTOR_PROPERTIES>());

                                    _companionInterfacePaths.Add(path);

                                    // The incremented index is written back into the buffer so the
                                    // next call asks for the following companion.
                                    connectorProps.CompanionIndex++;
                                    connectorProperties.StructureToPtr(connectorProps, 0);
                                }
                            } while (connectorProps.CompanionPortNumber != 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks run cheapest first, so the physical location test can decide before any hub is
        /// opened.
        /// </summary>
        protected override bool IsAssociatedDevice(IDevice maybeAssociatedDevice)
        {
            if (maybeAssociatedDevice.Class.ClassGuid != DeviceClasses.GUID_DEVCLASS_USB)
                return false;

            // Only candidates that share at least one hardware ID with some root are considered.
            if (!RootDevices.Any(rootDevice => rootDevice.HardwareIDs().Intersect(maybeAssociatedDevice.HardwareIDs()).Any()))
                return false;

            // Devices compatible with USB class 08, the mass storage class, are never claimed.
            if (maybeAssociatedDevice.CompatibleHardwareIDs().Contains(@"USB\Class_08"))
                return false;

            // A physical location identical byte for byte to a root's counts as the same unit.
            if ((maybeAssociatedDevice.PhysicalDeviceLocation() != null) &&
                RootDevices.Any(device => (device.PhysicalDeviceLocation() != null) &&
                                          device.PhysicalDeviceLocation()
                                                .SequenceEqual(maybeAssociatedDevice.PhysicalDeviceLocation())))
                return true;

            var deviceInterface = (maybeAssociatedDevice as IPhysicalDevice)?.TryGetInterface(DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB);
            if (deviceInterface == null)
                return false;

            var filePath = deviceInterface.FilePath;

            // The comparison uses the path without the "\\?\" prefix; for example "\\?\X" becomes
            // "X".
            if (filePath.StartsWith("\\\\?\\"))
                filePath = filePath.Substring("\\\\?\\".Length);

            // Rebuilt on each call so it reflects the current roots, including hubs claimed
            // earlier.
            UpdateCompanionInterfacePaths();

            if (_companionInterfacePaths.Contains(filePath))
                return true;

            return false;
        }
    }
}
