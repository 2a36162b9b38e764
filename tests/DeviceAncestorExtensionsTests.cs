/*
 * The public searches up a device's parent chain.
 */
using Devices;

using DaldeNor.Extensions;

using Xunit;

namespace DaldeNor.Tests
{
    public class DeviceAncestorExtensionsTests
    {
        [Fact]
        public void SearchesStartAtTheParent()
        {
            var tree = DeviceTree.Load(Machine.Load());
            var disk = tree.Find(Machine.Disk);
            var dock = tree.Find(Machine.Dock);

            // Per the assertions below, both the dock and the root complex are of the system
            // class.
            bool IsSystem(IDevice device) => device.Class?.ClassGuid == DeviceClasses.GUID_DEVCLASS_SYSTEM;
            // The first search gives the nearest matching ancestor, the dock, and the last search
            // gives the farthest, the root complex.
            Assert.Same(dock, disk.TryFindFirstAncestorDevice(IsSystem));
            Assert.Same(tree.Find(Machine.RootComplex), disk.TryFindLastAncestorDevice(IsSystem));
            // Searches begin at the parent, so a predicate that only the disk itself meets finds
            // nothing.
            Assert.Null(disk.TryFindLastAncestorDevice(device => device == disk));

            Assert.True(dock.IsAncestorOf(disk));
            Assert.False(disk.IsAncestorOf(dock));
            // IsAncestorOf is strict, while IsSelfOrAncestorOf also counts the device itself.
            Assert.False(disk.IsAncestorOf(disk));
            Assert.True(disk.IsSelfOrAncestorOf(disk));
            Assert.True(dock.IsSelfOrAncestorOf(disk));
            Assert.False(disk.IsSelfOrAncestorOf(dock));
        }
    }
}
