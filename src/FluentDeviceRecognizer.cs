/*
 * Provides a chainable way to test a device. Recognize starts a chain whose result begins true,
 * each method ANDs one condition into it and returns the same object, and the implicit conversion
 * to bool reads the final result. Because the conditions use &&, once one fails the later ones
 * stop querying the device. Chains also work inside predicates:
 * HasDescendentBillboardWithAllFragments builds a fresh chain for each descendant.
 */
using System;
using System.Linq;

using Devices;

using DaldeNor.Extensions;


namespace DaldeNor
{
    internal static class FluentDeviceRecognizerExtensions
    {
        public static FluentDeviceRecognizer Recognize(this IDevice device)
        {
            return new FluentDeviceRecognizer(device);
        }
    }

    internal class FluentDeviceRecognizer
    {
        private readonly IDevice _device;
        /// <summary>
        /// Each public call leaves this true only if it was already true and the new condition
        /// holds.
        /// </summary>
        private bool _result = true;

        public FluentDeviceRecognizer(IDevice device)
        {
            _device = device;
        }

        public static implicit operator bool(FluentDeviceRecognizer deviceMatcher)
        {
            return deviceMatcher._result;
        }

        public FluentDeviceRecognizer IsClass(Guid deviceClass)
        {
            _result = _result && _device.Class.ClassGuid == deviceClass;

            return this;
        }

        /// <summary>
        /// Passes when some hardware ID contains at least one of the fragments; with no fragments
        /// it fails. Matching is case-sensitive.
        /// </summary>
        public FluentDeviceRecognizer HasHardwareIDWithAnyFragments(params string[] fragments)
        {
            _result = _result && _device.HardwareIDs().Any(hardwareID => fragments.Any(fragment => hardwareID.Contains(fragment)));

            return this;
        }

        /// <summary>
        /// Passes only when a single hardware ID contains every fragment; fragments spread across
        /// several IDs do not count. With no fragments, any device that has a hardware ID passes.
        /// </summary>
        public FluentDeviceRecognizer HasHardwareIDWithAllFragments(params string[] fragments)
        {
            _result = _result && _device.HardwareIDs().Any(hardwareID => fragments.All(fragment => hardwareID.Contains(fragment)));

            return this;
        }

        public FluentDeviceRecognizer HasHardwareIDWithFragment(string fragment)
        {
            return HasHardwareIDWithAllFragments(fragment);
        }

        public FluentDeviceRecognizer HasDisplayNameWithAnyFragments(params string[] fragments)
        {
            // With no fragments this fails.
            _result = _result && fragments.Any(fragment => _device.DisplayName().Contains(fragment));
            
            return this;
        }

        public FluentDeviceRecognizer HasDescendentHardwareIDWithAllFragments(params string[] fragments)
        {
            // A descendant passes only if one of its hardware IDs holds all the fragments.
            _result = _result && _device.HasDescendent(descendent =>
                                                 descendent.HardwareIDs()
                                                           .Any(hardwareID => fragments.All(fragment => hardwareID.Contains(fragment))));

            return this;
        }

        public FluentDeviceRecognizer HasDisplayNameWithFragment(string fragment)
        {
            return HasDisplayNameWithAnyFragments(fragment);
        }

        public FluentDeviceRecognizer HasDescendent(Func<IDevice, bool> predicate)
        {
            _result = _result && _device.HasDescendent(predicate);

            return this;
        }

        public FluentDeviceRecognizer HasDescendentBillboardWithAllFragments(params string[] fragments)
        {
            return HasDescendent(descendent => descendent.Recognize().IsBillboardClass().HasHardwareIDWithAllFragments(fragments));
        }

        public FluentDeviceRecognizer HasChild(Func<IDevice, bool> predicate)
        {
            _result = _result && _device.HasChild(predicate);

            return this;
        }

        public FluentDeviceRecognizer HasDescendentCrwDisk()
        {
            // The spaces around CRW make it match only as a separate word in the display name.
            return HasDescendent(descendent => (descendent.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_DISKDRIVE) && descendent.DisplayName().Contains(" CRW "));
        }

        public FluentDeviceRecognizer HasDescendentIxdefenAudio()
        {
            return HasDescendent(descendent => (descendent.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_MEDIA) && descendent.DisplayName().StartsWith("IXDEFEN "));
        }

        public FluentDeviceRecognizer HasDescendentThunderbolt()
        {
            return HasDescendent(descendent => (descendent.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM) && descendent.DisplayName().Contains("Thunderbolt"));
        }

        public FluentDeviceRecognizer DoesNotHaveDescendentThunderbolt()
        {
            // HasDescendentThunderbolt writes _result itself, but the outer assignment replaces
            // that value. With _result true and a Thunderbolt descendant present, the inner call
            // sets true and the outer assignment stores !true, which is false; without such a
            // descendant it ends true. A prior false skips the call entirely.
            _result = _result && !HasDescendentThunderbolt();

            return this;
        }

        public FluentDeviceRecognizer HasDescendentCrwDiskDevice()
        {
            return HasDescendent(descendent => (descendent.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_DISKDRIVE) && descendent.DisplayName().Contains(" CRW "));
        }

        public FluentDeviceRecognizer IsPci()
        {
            // PCI devices are taken to be system-class devices whose display name contains "PCI".
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM && _device.DisplayName().Contains("PCI");

            return this;
        }

        public FluentDeviceRecognizer IsInLocalMachineContainer()
        {
            _result = _result && _device.IsInLocalMachineContainer();

            return this;
        }

        public FluentDeviceRecognizer IsThunderbolt()
        {
            // A system-class device outside the local machine container counts as Thunderbolt
            // here.
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM && !_device.IsInLocalMachineContainer();

            return this;
        }

        public FluentDeviceRecognizer IsPciBridge()
        {
            // Beyond the PCI test, requires base class 6 and subclass 4, the standard PCI class
            // code of a PCI-to-PCI bridge, together with device type 13.
            _result = _result &&
                       _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM &&
                       _device.DisplayName().Contains("PCI") &&
                       _device.Properties.Value<uint>(PropertyKeys.DEVPKEY_PciDevice_DeviceType) == 13 &&
                       _device.Properties.Value<uint>(PropertyKeys.DEVPKEY_PciDevice_BaseClass) == 6 &&
                       _device.Properties.Value<uint>(PropertyKeys.DEVPKEY_PciDevice_SubClass) == 4;

            return this;
        }

        public FluentDeviceRecognizer IsRemovable()
        {
            _result = _result && _device.IsRemovable();

            return this;
        }

        public FluentDeviceRecognizer IsUsbClass()
        {
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_USB;

            return this;
        }

        public FluentDeviceRecognizer IsHdcClass()
        {
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_HDC;

            return this;
        }

        public FluentDeviceRecognizer IsNetClass()
        {
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_NET;

            return this;
        }

        public FluentDeviceRecognizer IsBillboardClass()
        {
            // Billboard devices are recognised by the generic USB device class GUID.
            _result = _result && _device.Class.ClassGuid == DeviceClasses.GUID_DEVCLASS_USBDEVICE;

            return this;
        }
    }
}
