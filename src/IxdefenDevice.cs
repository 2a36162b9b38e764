/*
 * Base for a recognised unit. It holds the unit's name from the rule entry and the set of root
 * devices that make up the unit, starting with the device that matched. Subclasses decide through
 * IsAssociatedDevice which further devices join the set, and removal drops a device from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Devices;


namespace DaldeNor
{
    public abstract class IxdefenDevice : IIxdefenDevice
    {
        private readonly HashSet<IDevice> _rootDevices = new HashSet<IDevice>();

        protected IxdefenDevice(XElement deviceElement, IDevice initialDevice)
        {
            Name = deviceElement.Attribute("Name").Value;
            _rootDevices.Add(initialDevice);
        }

        public string Name { get; }
        public IEnumerable<IDevice> RootDevices => _rootDevices;


        /// <summary>
        /// Returns true both when the device is already a root and when the subclass accepts it; in
        /// the second case the device is also added.
        /// </summary>
        internal bool TryClaimAssociatedDevice(IDevice maybeSecondaryDevice)
        {
            if (_rootDevices.Any(rootDevice => rootDevice.Equals(maybeSecondaryDevice)))
                return true;

            if (!IsAssociatedDevice(maybeSecondaryDevice))
                return false;

            _rootDevices.Add(maybeSecondaryDevice);
            return true;
        }

        protected abstract bool IsAssociatedDevice(IDevice maybeAssociatedDevice);

        internal void OnDeviceRemoved(IDevice device)
        {
            _rootDevices.Remove(device);
        }

        public override string ToString()
        {
            // Expects at least one root. With several roots, only the first is shown, followed by
            // an ellipsis.
            return (_rootDevices.Count() == 1) ? _rootDevices.First().ToString() : $"{_rootDevices.First()}, ...";
        }
    }
}
