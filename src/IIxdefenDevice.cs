/*
 * Contracts for a recognized unit: a display name and the device nodes it is built from. Units
 * with ports also expose them, and each port reports its kind and the device currently attached,
 * with change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Devices;
using static Devices.DevicePropertyExtensions;

namespace DaldeNor
{
    public interface IIxdefenDevice
    {
        string Name { get; }

        IEnumerable<IDevice> RootDevices { get; }
    }

    public interface IIxdefenPortDevice : IIxdefenDevice
    {
        IEnumerable<IPort> Ports { get; }
    }

    public enum PortType
    {
        Unknown,
        Expansion,
        Hub
    }

    public interface IPort : INotifyPropertyChanged
    {
        string Name { get; }

        PortType PortType { get; }

        IDevice CurrentDevice { get; }
    }
}
