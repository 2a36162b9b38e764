/*
 * The RAID queries to the BeltaNia driver, answered by the stand-in driver of the sample machine.
 */
using System.Collections.Generic;
using System.Linq;

using Devices;

using NativeIO;

using Xunit;

namespace DaldeNor.Tests
{
    public class BeltaNiaDriverTests
    {
        /// <summary>
        /// Each string is disk number, starting offset and length, in the format Describe gives,
        /// for the two members of set 1 on disks 1 and 2.
        /// </summary>
        static readonly string[] _members = { "1 1048576 1000203837440", "2 1048576 1000203837440" };

        /// <summary>
        /// Turns extents into strings so that Assert.Equal compares their content and order.
        /// </summary>
        static IEnumerable<string> Describe(IEnumerable<Native.DISK_EXTENT> extents)
        {
            return extents.Select(extent => $"{extent.DiskNumber} {extent.StartingOffset} {extent.ExtentLength}");
        }

        [Fact]
        public void ExtentsBySetAndByDiskLeaveOutZeroLengthOnes()
        {
            DeviceTree.Load(Machine.Load());

            Assert.Equal(_members, Describe(BeltaNiaDriver.GetMemberExtentsFromRaidNumber(1)));
            // Asking by member disk 2 gives the whole set's extents, the same as asking by set 1.
            Assert.Equal(_members, Describe(BeltaNiaDriver.GetMemberExtentsFromDiskNumber(2)));
            // Disk 3 belongs to no set, so no extents come back.
            Assert.Empty(BeltaNiaDriver.GetMemberExtentsFromDiskNumber(3));
        }

        [Fact]
        public void VirtualDiskGivesItsSetNumber()
        {
            DeviceTree.Load(Machine.Load());

            Assert.Equal(1, BeltaNiaDriver.TryGetRaidSetNumberFromVirtualDiskNumber(4));
            // Virtual disk 4 maps to set 1, while member disk 1 gives null.
            Assert.Null(BeltaNiaDriver.TryGetRaidSetNumberFromVirtualDiskNumber(1));
        }

        [Fact]
        public void NoExtentsWhenNoDriverAnswers()
        {
            // With null registered for the driver path nothing answers, and the query yields an
            // empty sequence rather than throwing.
            NativeFile.Register(@"\\.\BeltaNia", null);

            Assert.Empty(BeltaNiaDriver.GetMemberExtentsFromRaidNumber(1));
        }
    }
}
