/*
 * The example: loads a machine file into the device-tree stand-in, starts the service on it and
 * lists the units it recognises, each with its ports. Then it prints the units that come and go
 * and the ports that change while it takes commands from standard input, one a line: remove ID
 * and add ID take a device with its subtree away and put it back, list lists again, raid N and
 * disk N print the extents of RAID set N or of the set on disk N, and vdisk N the set number of
 * virtual disk N.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Linq;

using Devices;


namespace DaldeNor.Example
{
    static class Program
    {
        /// <summary>
        /// Each unit as it was last shown; a removed unit has no root left to show.
        /// </summary>
        static readonly Dictionary<IIxdefenDevice, string> _shownUnits = new Dictionary<IIxdefenDevice, string>();

        static void Main(string[] args)
        {
            var tree = DeviceTree.Load(XElement.Load(args[0]));

            using (IDaldeNorService service = new DaldeNorService(tree))
            {
                service.StartWatchingForChanges();

                List(service);

                foreach (var unit in service.Devices)
                    WatchPorts(unit);
                service.Devices.CollectionChanged += OnCollectionChanged;

                string line;
                while ((line = Console.ReadLine()) != null)
                    Run(tree, service, line);
            }
        }

        static void Run(DeviceTree tree, IDaldeNorService service, string line)
        {
            var words = line.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1].Trim() : "";

            switch (words[0])
            {
                case "list":
                    List(service);
                    break;
                case "remove" when tree.Find(argument) != null:
                    tree.Remove(argument);
                    break;
                case "add" when tree.Find(argument) != null:
                    tree.Add(argument);
                    break;
                case "raid" when int.TryParse(argument, out var raidSetNumber):
                    PrintExtents(BeltaNiaDriver.GetMemberExtentsFromRaidNumber(raidSetNumber));
                    break;
                case "disk" when int.TryParse(argument, out var diskNumber):
                    PrintExtents(BeltaNiaDriver.GetMemberExtentsFromDiskNumber(diskNumber));
                    break;
                case "vdisk" when int.TryParse(argument, out var virtualDiskNumber):
                    Console.WriteLine(BeltaNiaDriver.TryGetRaidSetNumberFromVirtualDiskNumber(virtualDiskNumber)?.ToString() ?? "none");
                    break;
                case "remove":
                case "add":
                    Console.WriteLine($"unknown device: {argument}");
                    break;
                default:
                    Console.WriteLine($"unknown command: {line}");
                    break;
            }
        }

        static void List(IDaldeNorService service)
        {
            foreach (var unit in service.Devices)
            {
                ShowUnit("", unit);

                foreach (var port in ((IIxdefenPortDevice)unit).Ports)
                    PrintPort(port);
            }
        }

        static void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var unit = (IIxdefenDevice)e.NewItems[0];
                ShowUnit("added: ", unit);
                WatchPorts(unit);
            }
            else
            {
                Console.WriteLine($"removed: {_shownUnits[(IIxdefenDevice)e.OldItems[0]]}");
            }
        }

        static void WatchPorts(IIxdefenDevice unit)
        {
            foreach (var port in ((IIxdefenPortDevice)unit).Ports)
                port.PropertyChanged += (sender, e) => PrintPort((IPort)sender);
        }

        static void ShowUnit(string prefix, IIxdefenDevice unit)
        {
            _shownUnits[unit] = $"{unit.Name}: {unit}";
            Console.WriteLine(prefix + _shownUnits[unit]);
        }

        static void PrintExtents(IEnumerable<Native.DISK_EXTENT> extents)
        {
            foreach (var extent in extents)
                Console.WriteLine($"disk {extent.DiskNumber} offset {extent.StartingOffset} length {extent.ExtentLength}");
        }

        static void PrintPort(IPort port)
        {
            Console.WriteLine($"  {port.Name} ({port.PortType}): {port.CurrentDevice?.ToString() ?? "empty"}");
        }
    }
}
