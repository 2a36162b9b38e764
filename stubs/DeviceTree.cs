/*
 * Stand-in for the Windows device tree: loads a machine file into devices, lists the present
 * devices by setup class, and raises the device source's events when a caller removes a device or
 * adds it back. A device's properties are its attributes in the machine file. Loading registers
 * a stand-in USB hub under each HubInterface path, and the stand-in BeltaNia driver when the file
 * holds RAID sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using NativeIO;

namespace Devices
{
    public class DeviceTree : IDeviceSource
    {
        readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();

        readonly Dictionary<Guid, DeviceClass> _classes = new Dictionary<Guid, DeviceClass>();

        Device _root;

        public event EventHandler<DeviceEventArgs> DeviceStarted;

        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public IEnumerable<DeviceClass> Classes => _classes.Values;

        public static DeviceTree Load(XElement machine)
        {
            var tree = new DeviceTree();
            tree._root = tree.LoadDevice(machine.Element("Device"), null);

            var raidSets = machine.Elements("RaidSet").ToArray();
            if (raidSets.Length > 0)
                NativeFile.Register(@"\\.\BeltaNia", new RaidDriver(raidSets).DeviceIoControl);

            return tree;
        }

        public IDevice Find(string id) => _devices.TryGetValue(id, out var device) ? device : null;

        /// <summary>
        /// Detaches the device with its subtree; each device of it is reported removed, children
        /// before their parent.
        /// </summary>
        public void Remove(string id)
        {
            var device = _devices[id];
            lock (device.ParentDevice.ChildDevices)
            {
                if (!device.ParentDevice.ChildDevices.Remove(device))
                    return;
            }

            foreach (var removedDevice in Subtree(device).Reverse())
                DeviceRemoved?.Invoke(this, new DeviceEventArgs(removedDevice));
        }

        /// <summary>
        /// Puts a removed device back under its former parent; it and then its subtree are reported
        /// started, parents first.
        /// </summary>
        public void Add(string id)
        {
            var device = _devices[id];
            lock (device.ParentDevice.ChildDevices)
            {
                if (device.ParentDevice.ChildDevices.Contains(device))
                    return;
                device.ParentDevice.ChildDevices.Add(device);
            }

            foreach (var addedDevice in Subtree(device))
                DeviceStarted?.Invoke(this, new DeviceEventArgs(addedDevice));
        }

        static IEnumerable<IDevice> Subtree(IDevice device) => new[] { device }.Concat(device.Children.SelectMany(Subtree));

        Device LoadDevice(XElement element, Device parent)
        {
            var hubInterface = (string)element.Attribute("HubInterface");
            var device = new Device((string)element.Attribute("Id"), ClassOf((string)element.Attribute("Class")), parent,
                                    ReadProperties(element), hubInterface);
            _devices.Add(device.Id, device);

            if (hubInterface != null)
                NativeFile.Register(hubInterface, new UsbHub(element).DeviceIoControl);

            foreach (var childElement in element.Elements("Device"))
                device.ChildDevices.Add(LoadDevice(childElement, device));

            return device;
        }

        /// <summary>
        /// The class name is the suffix of a GUID_DEVCLASS_ field, in any case.
        /// </summary>
        DeviceClass ClassOf(string name)
        {
            if (name == null)
                return null;

            var classGuid = (Guid)typeof(DeviceClasses).GetField("GUID_DEVCLASS_" + name.ToUpperInvariant()).GetValue(null);
            if (!_classes.TryGetValue(classGuid, out var deviceClass))
            {
                deviceClass = new DeviceClass(classGuid, () => Subtree(_root).Where(device => device.Class?.ClassGuid == classGuid).ToList());
                _classes.Add(classGuid, deviceClass);
            }

            return deviceClass;
        }

        static DeviceProperties ReadProperties(XElement element)
        {
            var values = new Dictionary<string, object>();

            foreach (var attribute in element.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case PropertyKeys.DEVPKEY_Device_HardwareIds:
                    case PropertyKeys.DEVPKEY_Device_CompatibleIds:
                    case PropertyKeys.DEVPKEY_Device_LocationPaths:
                        values[attribute.Name.LocalName] = attribute.Value.Split(';');
                        break;
                    case PropertyKeys.DEVPKEY_Device_InLocalMachineContainer:
                    case PropertyKeys.DEVPKEY_Device_Removable:
                        values[attribute.Name.LocalName] = (bool)attribute;
                        break;
                    case PropertyKeys.DEVPKEY_Device_PhysicalDeviceLocation:
                        values[attribute.Name.LocalName] = Convert.FromHexString(attribute.Value);
                        break;
                    default:
                        values[attribute.Name.LocalName] = attribute.Value;
                        break;
                }
            }

            return new DeviceProperties(values);
        }

        class Device : IPhysicalDevice
        {
            readonly string _hubInterface;

            public Device(string id, DeviceClass deviceClass, Device parent, DeviceProperties properties, string hubInterface)
            {
                Id = id;
                Class = deviceClass;
                ParentDevice = parent;
                Properties = properties;
                _hubInterface = hubInterface;
            }

            public string Id { get; }

            public DeviceClass Class { get; }

            /// <summary>
            /// Kept while the device is removed, so that adding it back finds its place.
            /// </summary>
            public Device ParentDevice { get; }

            public List<Device> ChildDevices { get; } = new List<Device>();

            public IDevice Parent => ParentDevice;

            public IEnumerable<IDevice> Children
            {
                get
                {
                    lock (ChildDevices)
                        return ChildDevices.ToArray();
                }
            }

            public DeviceProperties Properties { get; }

            public DeviceInterface TryGetInterface(Guid interfaceClassGuid)
            {
                return interfaceClassGuid == DeviceInterfaceClasses.GUID_DEVINTERFACE_USB_HUB && _hubInterface != null ? new DeviceInterface(_hubInterface) : null;
            }

            public override string ToString() => Id;
        }
    }
}
