/*
 * Tracks which device is attached to one named port of a recognised unit. The port element holds a
 * single Child or Descendant query, which is run against each root device of the owner until one
 * yields a device. The result is published through CurrentDevice with change notification, and
 * TryAddDevice and TryRemoveDevice let the owner update the port as devices arrive and leave.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Devices;


namespace DaldeNor
{
    internal class Port : NotifyPropertyChanged, IPort
    {
        private readonly IxdefenDevice _owner;
        private readonly XElement _portElement;
        private IDevice _currentDevice;

        public Port(IxdefenDevice owner, XElement portElement)
        {
            _owner = owner;
            _portElement = portElement;

            Name = _portElement.Attribute("Name").Value;
            // Enum.Parse throws if Type does not name a PortType member.
            PortType = (PortType) Enum.Parse(typeof(PortType), _portElement.Attribute("Type").Value);

            UpdateCurrentDevice();
        }

        public string Name { get; }
        public PortType PortType { get; }
        
        public IDevice CurrentDevice
        {
            get => _currentDevice;
            private set => Set(ref _currentDevice, value, nameof(CurrentDevice));
        }


        internal void UpdateCurrentDevice()
        {
            CurrentDevice = TryFindPortDevice();
        }

        private IDevice TryFindPortDevice()
        {
            // Single throws unless the port element holds exactly one query element.
            var deviceElement = _portElement.Elements().Single();

            return _owner.RootDevices.Select(rootDevice => DeviceRecognizer.TryFind(rootDevice, deviceElement))
                .Where(memberDevice => memberDevice != null).FirstOrDefault();
        }

        /// <summary>
        /// Re-runs the query and takes the device only if the query now resolves to it, so an
        /// arriving device that belongs elsewhere leaves this port unchanged.
        /// </summary>
        internal bool TryAddDevice(IDevice device)
        {
            var maybeMemberDevice = TryFindPortDevice();
            if (device.Equals(maybeMemberDevice))
            {
                CurrentDevice = maybeMemberDevice;
                return true;
            }

            return false;
        }

        internal bool TryRemoveDevice(IDevice device)
        {
            if (device.Equals(CurrentDevice))
            {
                CurrentDevice = null;
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return CurrentDevice != null ? $"{Name}: {CurrentDevice}" : Name;
        }
    }
}
