/*
 * The service following the device tree: units and ports as devices leave and come back, and a
 * disposed service that no longer follows it.
 */
using System.Collections.Generic;
using System.Linq;

using Devices;

using Xunit;

namespace DaldeNor.Tests
{
    public class WatchTests
    {
        readonly DeviceTree _tree = DeviceTree.Load(Machine.Load());

        readonly IDaldeNorervice _service;

        public WatchTests()
        {
            _service = new DaldeNorervice(_tree);
            _service.StartWatchingForChanges();
        }

        IPort Bay1 => ((IIxdefenPortDevice)_service.Devices.Single(unit => unit.Name == Machine.DockName)).Ports.First();

        [Fact]
        public void UnitLeavesWithItsRootAndComesBackWithIt()
        {
            var devices = _service.Devices;
            var changes = new List<string>();
            devices.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            devices.CollectionChanged += (sender, e) => changes.Add($"{e.Action} {((IIxdefenDevice)(e.NewItems ?? e.OldItems)[0]).Name}");

            _tree.Remove(Machine.Dock);
            Assert.DoesNotContain(devices, unit => unit.Name == Machine.DockName);
            _tree.Add(Machine.Dock);

            Assert.Equal(new[] { "Count", $"Remove {Machine.DockName}", "Count", $"Add {Machine.DockName}" }, changes);
            Assert.Equal(Machine.Disk, Bay1.CurrentDevice.ToString());
        }

        [Fact]
        public void PortEmptiesWhenItsDiskLeavesAndFillsWhenItComesBack()
        {
            var bay = Bay1;
            var changes = new List<string>();
            bay.PropertyChanged += (sender, e) => changes.Add($"{e.PropertyName} {bay.CurrentDevice}");

            _tree.Remove(Machine.Disk);
            _tree.Add(Machine.Disk);

            Assert.Equal(new[] { "CurrentDevice ", $"CurrentDevice {Machine.Disk}" }, changes);
        }

        [Fact]
        public void DisposedServiceIgnoresLaterEvents()
        {
            var devices = _service.Devices;
            var bay = Bay1;

            _service.Dispose();
            _tree.Remove(Machine.Disk);
            _tree.Remove(Machine.Hub);

            Assert.Equal(2, devices.Count);
            Assert.Equal(Machine.Disk, bay.CurrentDevice.ToString());
        }
    }
}
