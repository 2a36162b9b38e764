/*
 * A USB unit gathering its companion hub: through the hubs' port connector requests, through an
 * equal physical location, and never a mass storage device.
 */
using System.Linq;
using System.Xml.Linq;

using Devices;

using Xunit;

namespace DaldeNor.Tests
{
    public class UsbCompanionTests
    {
        [Fact]
        public void CompanionHubJoinsAndUnitStaysUntilBothHubsLeave()
        {
            var tree = DeviceTree.Load(Machine.Load());
            IDaldeNorService service = new DaldeNorService(tree);
            service.StartWatchingForChanges();

            var hub = Assert.Single(service.Devices, unit => unit.Name == Machine.HubName);
            Assert.Equal(new[] { Machine.Hub, Machine.CompanionHub }, hub.RootDevices.Select(device => device.ToString()).OrderBy(id => id));

            tree.Remove(Machine.Hub);
            Assert.Contains(hub, service.Devices);
            tree.Remove(Machine.CompanionHub);
            Assert.DoesNotContain(hub, service.Devices);
        }

        [Fact]
        public void EqualPhysicalLocationIsEnough()
        {
            Assert.Equal(new[] { 2 }, HubRootCounts(compatibleIds: null));
        }

        [Fact]
        public void MassStorageIsNeverClaimed()
        {
            Assert.Equal(new[] { 1, 1 }, HubRootCounts(compatibleIds: @"USB\Class_08"));
        }

        /// <summary>
        /// The root counts of the hub units when the companion hub answers no hub requests but
        /// shares the hub's physical location.
        /// </summary>
        static int[] HubRootCounts(string compatibleIds)
        {
            var machine = Machine.Load();
            var companionHub = machine.Descendants("Device").Single(device => (string)device.Attribute("Id") == Machine.CompanionHub);
            companionHub.SetAttributeValue("HubInterface", null);
            companionHub.SetAttributeValue("PhysicalLocation", "0A1B2C");
            companionHub.SetAttributeValue("CompatibleIds", compatibleIds);

            IDaldeNorService service = new DaldeNorService(DeviceTree.Load(machine));

            return service.Devices.Where(unit => unit.Name == Machine.HubName).Select(unit => unit.RootDevices.Count()).ToArray();
        }
    }
}
