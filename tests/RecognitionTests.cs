/*
 * Recognition of the units on a machine: the listing with its ports, and the climb from a device
 * that is no unit to the device above it.
 */
using System.Linq;

using Devices;

using Xunit;

namespace DaldeNor.Tests
{
    public class RecognitionTests
    {
        [Fact]
        public void ListsEachUnitWithItsPortsFilledAndEmpty()
        {
            IDaldeNorService service = new DaldeNorService(DeviceTree.Load(Machine.Load()));

            var units = service.Devices.Cast<IIxdefenPortDevice>().ToDictionary(unit => unit.Name);

            Assert.Equal(new[] { Machine.DockName, Machine.HubName }, units.Keys.OrderBy(name => name));
            Assert.Equal(Machine.Dock, units[Machine.DockName].ToString());
            Assert.Equal(new[] { $"Bay 1: {Machine.Disk}", "Bay 2" }, units[Machine.DockName].Ports.Select(port => port.ToString()));
            Assert.Equal($"{Machine.Hub}, ...", units[Machine.HubName].ToString());
            Assert.Equal(new[] { $"Port 1: {Machine.HubDevice}", "Port 2" }, units[Machine.HubName].Ports.Select(port => port.ToString()));
        }

        [Fact]
        public void DevicesThatAreNoUnitClimbToTheDeviceAbove()
        {
            var tree = DeviceTree.Load(Machine.Load());
            // Without its storage controller the dock matches no rule.
            tree.Remove(Machine.StorageController);
            IDaldeNorService service = new DaldeNorService(tree);
            service.StartWatchingForChanges();
            Assert.DoesNotContain(service.Devices, unit => unit.Name == Machine.DockName);

            // The arriving controller climbs to the dock, which now makes a unit.
            tree.Add(Machine.StorageController);

            var dock = (IIxdefenPortDevice)Assert.Single(service.Devices, unit => unit.Name == Machine.DockName);
            Assert.Equal(Machine.Dock, dock.RootDevices.Single().ToString());
            Assert.Equal(Machine.Disk, dock.Ports.First().CurrentDevice.ToString());

            // A USB device that matches no rule climbs to the top and makes no unit.
            tree.Remove(Machine.CompositeDevice);
            tree.Add(Machine.CompositeDevice);
            Assert.Equal(2, service.Devices.Count);
        }
    }
}
