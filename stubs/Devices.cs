/*
 * Stand-in for the Windows device-tree library: the device contracts, the setup class and
 * interface class GUIDs, the property keys and the property readers that DaldeNor uses. The
 * devices themselves come from DeviceTree, which reads a machine file.
 */
using System;
using System.Collections.Generic;

namespace Devices
{
    /// <summary>
    /// Each read of DeviceClass.Devices runs its function again, so it gives the devices present at
    /// that moment. DeviceProperties gives null for a key it lacks, and Value gives the type's
    /// default for a missing value or one of another type. The extension readers therefore give an
    /// empty array for missing hardware or compatible IDs, false for the two flags, and null
    /// otherwise.
    /// </summary>
    public interface IDevice
    {
        DeviceClass Class { get; }

        IDevice Parent { get; }

        IEnumerable<IDevice> Children { get; }

        DeviceProperties Properties { get; }
    }

    public interface IPhysicalDevice : IDevice
    {
        DeviceInterface TryGetInterface(Guid interfaceClassGuid);
    }

    public interface IDeviceSource
    {
        event EventHandler<DeviceEventArgs> DeviceStarted;

        event EventHandler<DeviceEventArgs> DeviceRemoved;

        IEnumerable<DeviceClass> Classes { get; }
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }
    }

    /// <summary>
    /// A setup class and the devices of it that are present in the tree now.
    /// </summary>
    public class DeviceClass
    {
        readonly Func<IEnumerable<IDevice>> _devices;

        public DeviceClass(Guid classGuid, Func<IEnumerable<IDevice>> devices)
        {
            ClassGuid = classGuid;
            _devices = devices;
        }

        public Guid ClassGuid { get; }

        public IEnumerable<IDevice> Devices => _devices();
    }

    public class DeviceInterface
    {
        public DeviceInterface(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public class DeviceProperties
    {
        readonly Dictionary<string, object> _values;

        public DeviceProperties(Dictionary<string, object> values)
        {
            _values = values;
        }

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public T Value<T>(string key) => this[key] is T value ? value : default;
    }

    public static class DeviceClasses
    {
        public static readonly Guid GUID_DEVCLASS_SYSTEM = new Guid("4d36e97d-e325-11ce-bfc1-08002be10318");
        public static readonly Guid GUID_DEVCLASS_USB = new Guid("36fc9e60-c465-11cf-8056-444553540000");
        public static readonly Guid GUID_DEVCLASS_USBDEVICE = new Guid("88bae032-5a81-49f0-bc3d-a4ff138216d6");
        public static readonly Guid GUID_DEVCLASS_SCSIADAPTER = new Guid("4d36e97b-e325-11ce-bfc1-08002be10318");
        public static readonly Guid GUID_DEVCLASS_HDC = new Guid("4d36e96a-e325-11ce-bfc1-08002be10318");
        public static readonly Guid GUID_DEVCLASS_DISKDRIVE = new Guid("4d36e967-e325-11ce-bfc1-08002be10318");
        public static readonly Guid GUID_DEVCLASS_MEDIA = new Guid("4d36e96c-e325-11ce-bfc1-08002be10318");
        public static readonly Guid GUID_DEVCLASS_NET = new Guid("4d36e972-e325-11ce-bfc1-08002be10318");
    }

    public static class DeviceInterfaceClasses
    {
        public static readonly Guid GUID_DEVINTERFACE_USB_HUB = new Guid("f18a0e88-c30c-11d0-8815-00a0c906bed8");
    }

    /// <summary>
    /// Each key is the name of the machine file attribute that holds the property.
    /// </summary>
    public static class PropertyKeys
    {
        public const string DEVPKEY_NAME = "Name";
        public const string DEVPKEY_Device_HardwareIds = "HardwareIds";
        public const string DEVPKEY_Device_CompatibleIds = "CompatibleIds";
        public const string DEVPKEY_Device_LocationPaths = "LocationPaths";
        public const string DEVPKEY_Device_LocationInfo = "LocationInfo";
        public const string DEVPKEY_Device_InLocalMachineContainer = "InLocalMachineContainer";
        public const string DEVPKEY_Device_Removable = "Removable";
        public const string DEVPKEY_Device_PhysicalDeviceLocation = "PhysicalLocation";
        public const string DEVPKEY_PciDevice_DeviceType = "PciDeviceType";
        public const string DEVPKEY_PciDevice_BaseClass = "PciBaseClass";
        public const string DEVPKEY_PciDevice_SubClass = "PciSubClass";
    }

    public static class DevicePropertyExtensions
    {
        public static string[] HardwareIDs(this IDevice device) => device.Properties.Value<string[]>(PropertyKeys.DEVPKEY_Device_HardwareIds) ?? new string[0];

        public static string[] CompatibleHardwareIDs(this IDevice device) => device.Properties.Value<string[]>(PropertyKeys.DEVPKEY_Device_CompatibleIds) ?? new string[0];

        public static byte[] PhysicalDeviceLocation(this IDevice device) => device.Properties.Value<byte[]>(PropertyKeys.DEVPKEY_Device_PhysicalDeviceLocation);

        public static string DisplayName(this IDevice device) => device.Properties.Value<string>(PropertyKeys.DEVPKEY_NAME);

        public static bool IsInLocalMachineContainer(this IDevice device) => device.Properties.Value<bool>(PropertyKeys.DEVPKEY_Device_InLocalMachineContainer);

        public static bool IsRemovable(this IDevice device) => device.Properties.Value<bool>(PropertyKeys.DEVPKEY_Device_Removable);
    }
}
