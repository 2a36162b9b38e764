/*
 * The service following the device tree: units and ports as devices leave and come back, a
 * removal while the first read waits for the scan, and a disposed service that no longer follows
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Devices;

using Xunit;

namespace DaldeNor.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own tree and watching
    /// service from the constructor.
    /// </summary>
    public class WatchTests
    {
        readonly DeviceTree _tree = DeviceTree.Load(Machine.Load());

        readonly IDaldeNorService _service;

        public WatchTests()
        {
            _service = new DaldeNorService(_tree);
            _service.StartWatchingForChanges();
        }

        /// <summary>
        /// Looks up the dock unit on every read, so after the dock leaves and returns this gives
        /// the first port of the unit that now stands.
        /// </summary>
        IPort Bay1 => ((IIxdefenPortDevice)_service.Devices.Single(unit => unit.Name == Machine.DockName)).Ports.First();

        [Fact]
        public void UnitLeavesWithItsRootAndComesBackWithIt()
        {
            var devices = _service.Devices;
            var changes = new List<string>();
            devices.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            // An addition carries its unit in NewItems and a removal in OldItems, so the name
            // recorded is the unit that changed.
            devices.CollectionChanged += (sender, e) => changes.Add($"{e.Action} {((IIxdefenDevice)(e.NewItems ?? e.OldItems)[0]).Name}");

            _tree.Remove(Machine.Dock);
            Assert.DoesNotContain(devices, unit => unit.Name == Machine.DockName);
            _tree.Add(Machine.Dock);

            // Each removal and each addition raises a Count change before its collection change.
            Assert.Equal(new[] { "Count", $"Remove {Machine.DockName}", "Count", $"Add {Machine.DockName}" }, changes);
            Assert.Equal(Machine.Disk, Bay1.CurrentDevice.ToString());
        }

        [Fact]
        public void PortEmptiesWhenItsDiskLeavesAndFillsWhenItComesBack()
        {
            var bay = Bay1;
            var changes = new List<string>();
            // The bay's CurrentDevice is read when the event is raised, not afterwards.
            bay.PropertyChanged += (sender, e) => changes.Add($"{e.PropertyName} {bay.CurrentDevice}");

            _tree.Remove(Machine.Disk);
            _tree.Add(Machine.Disk);

            // The first entry ends in a space because the emptied bay shows no device.
            Assert.Equal(new[] { "CurrentDevice ", $"CurrentDevice {Machine.Disk}" }, changes);
        }

        /// <summary>
        /// A device source whose listing of classes waits until the test releases it, so that the
        /// scan holds the service meanwhile.
        /// </summary>
        class HeldSource : IDeviceSource
        {
            /// <summary>
            /// The test removes devices from this tree, and the event accessors below pass its
            /// events straight through to the service.
            /// </summary>
            public readonly DeviceTree Tree = DeviceTree.Load(Machine.Load());

            /// <summary>
            /// Set once the scan reaches Classes, so the test knows the scan is held.
            /// </summary>
            public readonly ManualResetEventSlim Listing = new ManualResetEventSlim();

            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public event EventHandler<DeviceEventArgs> DeviceStarted { add => Tree.DeviceStarted += value; remove => Tree.DeviceStarted -= value; }

            public event EventHandler<DeviceEventArgs> DeviceRemoved { add => Tree.DeviceRemoved += value; remove => Tree.DeviceRemoved -= value; }

            public IEnumerable<DeviceClass> Classes
            {
                get
                {
                    Listing.Set();
                    // Blocks the scan until the test sets Release.
                    Release.Wait();
                    return Tree.Classes;
                }
            }
        }

        /// <summary>
        /// Polls until the thread enters a wait, sleep or join, so its action has reached a
        /// blocking point before the caller goes on. The thread is a background thread, so a hung
        /// thread does not keep the process alive.
        /// </summary>
        static Thread StartUntilBlocked(Action action)
        {
            var thread = new Thread(() => action()) { IsBackground = true };
            thread.Start();
            while ((thread.ThreadState & ThreadState.WaitSleepJoin) == 0)
                Thread.Sleep(1);
            return thread;
        }

        [Fact]
        public void RemovalWhileTheFirstReadWaitsForTheScanDoesNotHang()
        {
            var source = new HeldSource();
            IDaldeNorService service = new DaldeNorService(source);
            service.StartWatchingForChanges();
            // Waits until the scan is inside Classes, which holds the service.
            source.Listing.Wait();

            // Both the removal and the first read begin while the scan is held, and each blocks
            // before the scan is released.
            var removing = StartUntilBlocked(() => source.Tree.Remove(Machine.Disk));
            var reading = StartUntilBlocked(() => _ = service.Devices);
            source.Release.Set();

            // The five-second joins turn a hang into a failed assertion instead of a stalled run.
            Assert.True(removing.Join(5000) && reading.Join(5000));
        }

        [Fact]
        public void DisposedServiceIgnoresLaterEvents()
        {
            var devices = _service.Devices;
            var bay = Bay1;

            _service.Dispose();
            _tree.Remove(Machine.Disk);
            _tree.Remove(Machine.Hub);

            // After Dispose, removing the disk and the hub changes neither the units nor the bay,
            // since the service no longer follows the tree.
            Assert.Equal(2, devices.Count);
            Assert.Equal(Machine.Disk, bay.CurrentDevice.ToString());
        }
    }
}
