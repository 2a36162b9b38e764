/*
 * The example: loads a machine file into the device-tree stand-in, starts the service on it and
 * lists the units it recognises, each with its ports.
 */
using System;
using System.Xml.Linq;

using Devices;


namespace DaldeNor.Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            var tree = DeviceTree.Load(XElement.Load(args[0]));
            IDaldeNorervice service = new DaldeNorervice(tree);
            service.StartWatchingForChanges();

            List(service);
        }

        static void List(IDaldeNorervice service)
        {
            foreach (var unit in service.Devices)
            {
                Console.WriteLine($"{unit.Name}: {unit}");

                foreach (var port in ((IIxdefenPortDevice)unit).Ports)
                    PrintPort(port);
            }
        }

        static void PrintPort(IPort port)
        {
            Console.WriteLine($"  {port.Name} ({port.PortType}): {port.CurrentDevice?.ToString() ?? "empty"}");
        }
    }
}
