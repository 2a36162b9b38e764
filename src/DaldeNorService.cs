/*
 * Keeps the collection of recognized units in step with the device tree. StartWatchingForChanges
 * subscribes to start and removal events and scans existing devices of six classes on a worker
 * thread; the Devices getter scans synchronously if no scan has run. HandleNewDevice lets existing
 * units claim a device, else tries to recognize a new unit, else files it under a port, and
 * TryRecognize climbs through parents. All of this runs under one reentrant lock, so the nested
 * calls on one thread do not deadlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Devices;
using DaldeNor.Extensions;
using static Devices.DeviceClasses;

namespace DaldeNor
{
    public interface IDaldeNorService : IDisposable
    {
        IIxdefenDeviceCollection Devices { get; }

        void StartWatchingForChanges();
    }

    public class DaldeNorService : IDaldeNorService
    {
        readonly IDeviceSource _deviceSource;

        readonly IxdefenDeviceCollection _devices = new IxdefenDeviceCollection();

        /// <summary>
        /// Set by either scan path; the getter checks it to avoid scanning again.
        /// </summary>
        bool _didPopulateExistingDevices = false;

        readonly object _syncRoot = new object();

        public DaldeNorService(IDeviceSource deviceSource)
        {
            _deviceSource = deviceSource;
        }

        ~DaldeNorService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _deviceSource.DeviceStarted -= OnDeviceStarted;
                _deviceSource.DeviceRemoved -= OnDeviceRemoved;
            }
        }

        public void StartWatchingForChanges()
        {
            // Handlers are attached before the scan starts, so devices arriving meanwhile are not
            // missed.
            _deviceSource.DeviceStarted += OnDeviceStarted;
            _deviceSource.DeviceRemoved += OnDeviceRemoved;

            // The scan runs on a worker thread, so this returns before existing devices are
            // listed.
            Task.Run(() => PopulateExistingDevices());
        }

        IIxdefenDevice TryRecognize(IDevice device)
        {
            lock (_syncRoot)
            {
                // A system-class node counts as a root only outside the local machine container,
                // the opposite of the IsThunderbolt test; any USB-class node counts as a root.
                bool isSystemRoot = (device.Class.ClassGuid == GUID_DEVCLASS_SYSTEM && !device.IsInLocalMachineContainer());
                bool isUsbRoot = (device.Class.ClassGuid == GUID_DEVCLASS_USB);
                bool isParentRecognizedStorageDeviceClass = (device.Class.ClassGuid == GUID_DEVCLASS_DISKDRIVE ||
                                                             device.Class.ClassGuid == GUID_DEVCLASS_SCSIADAPTER ||
                                                             device.Class.ClassGuid == GUID_DEVCLASS_HDC);

                if (isSystemRoot || isUsbRoot)
                {
                    var result = DeviceRecognizer.TryRecognize(device);
                    if (result != null)
                        return result;

                    // When the recognizer rejects a root, the parent is handled instead, so the
                    // search climbs the tree and may return a unit built from the parent.
                    return HandleNewDevice(device.Parent);
                }
                else if (isParentRecognizedStorageDeviceClass)
                {
                    // Disks and storage controllers never become units here; their parent is
                    // handled instead.
                    return HandleNewDevice(device.Parent);
                }
                else
                {
                    return null;
                }
            }
        }

        void PopulateExistingDevices()
        {
            lock (_syncRoot)
            {
                var deviceClassGuids = new[] {
                    GUID_DEVCLASS_SYSTEM,
                    GUID_DEVCLASS_USB,
                    GUID_DEVCLASS_USBDEVICE,
                    GUID_DEVCLASS_SCSIADAPTER,
                    GUID_DEVCLASS_HDC,
                    GUID_DEVCLASS_DISKDRIVE
                };

                var unhandledDevices = _deviceSource
                    .Classes
                    .Where(deviceClass => deviceClassGuids.Contains(deviceClass.ClassGuid))
                    .SelectMany(deviceClass => deviceClass.Devices);

                // Return values are ignored because new units are already added inside
                // HandleNewDevice.
                foreach (var unhandledDevice in unhandledDevices)
                    HandleNewDevice(unhandledDevice);

                _didPopulateExistingDevices = true;
            }
        }

        void OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            // Goes through the Devices getter, which can start the initial scan if a removal
            // arrives first. Port removal runs whenever TryRemove returns false, including when a
            // unit lost one root but kept others.
            lock (_syncRoot)
            {
                // Search devices linked to DaldeNor, and remove the ones that are no longer present
                if (!Devices.TryRemove(e.Device))
                {
                    // Search devices with ports and remove the device from the list of current devices, if present
                    RemoveDeviceFromPorts(e.Device);
                }
            }
        }

        IIxdefenDevice HandleNewDevice(IDevice device)
        {
            lock (_syncRoot)
            {
                // A device without a class is ignored.
                if (device.Class?.ClassGuid is null)
                    return null;

                // See if any of our current owned devices will take the device
                if (_devices.OfType<IxdefenDevice>().Any(existingIxdefenDevice => existingIxdefenDevice.TryClaimAssociatedDevice(device)))
                    return null;

                // See if the device corresponds to an IXDEFEN device, and add it to our current device list. If we already
                // have an IXDEFEN device with a matching root, skip it.
                if (!_devices.OfType<IxdefenDevice>().Any(existingIxdefenDevice => existingIxdefenDevice.RootDevices.Contains(device)))
                {
                    var newIxdefenDevice = TryRecognize(device);
                    // TryAdd fails when recognition returned a unit already in the set, such as
                    // one just added by the parent walk in TryRecognize; the child then falls
                    // through to the port step.
                    if (newIxdefenDevice != null && _devices.TryAdd(newIxdefenDevice))
                        return newIxdefenDevice;
                }

                // See if the device corresponds to a port on an IXDEFEN device, and add it to the device list for that
                // port.
                TryAddDeviceToPort(device);
            }

            // Null for everything short of a new unit, including claimed devices and port entries.
            return null;
        }

        void OnDeviceStarted(object sender, DeviceEventArgs e)
        {
            _ = HandleNewDevice(e.Device);
        }

        bool TryAddDeviceToPort(IDevice device)
        {
            // Ports of every unit that has them, read lazily; only the concrete Port type can
            // accept or drop devices.
            var suitablePorts = _devices.OfType<IIxdefenPortDevice>().SelectMany(d => d.Ports);

            foreach (Port port in suitablePorts.OfType<Port>())
            {
                // The first port that accepts the device ends the search, so a device lands on at
                // most one port.
                if (port.TryAddDevice(device))
                    return true;
            }

            return false;
        }

        void RemoveDeviceFromPorts(IDevice device)
        {
            var suitablePorts = _devices.OfType<IIxdefenPortDevice>().SelectMany(d => d.Ports);

            foreach (Port port in suitablePorts.OfType<Port>())
            {
                // Likewise stops after the first port that held the device.
                if (port.TryRemoveDevice(device))
                    break;
            }
        }

        internal  IxdefenDeviceCollection Devices
        {
            get
            {
                // This check takes _syncRoot, the lock that the scan and the event handlers take, so
                // a removal during the first read cannot deadlock. The flag is set before scanning,
                // so only the first read with a clear flag scans.
                lock (_syncRoot)
                {
                    if (!_didPopulateExistingDevices)
                    {
                        _didPopulateExistingDevices = true;
                        PopulateExistingDevices();
                    }
                }

                return _devices;
            }
        }

        IIxdefenDeviceCollection IDaldeNorService.Devices => Devices;
    }
}
