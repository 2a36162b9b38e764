/*
 * Adds named ports, built once from the entry's Ports/Port elements, or an empty list when Ports
 * is absent. Each port resolves its device at once, which relies on the base constructor having
 * already registered the initial root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Devices;


namespace DaldeNor
{
    public abstract class IxdefenPortDevice : IxdefenDevice, IIxdefenPortDevice
    {
        protected IxdefenPortDevice(XElement deviceElement, IDevice initialDevice) : base(deviceElement, initialDevice)
        {
            Ports = (deviceElement.Element("Ports")?.Elements("Port") ?? new XElement[0]).Select(portElement => new Port(this, portElement)).ToList();
        }

        public IEnumerable<IPort> Ports { get; }
    }
}
