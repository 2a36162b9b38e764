/*
 * Stand-in for the BeltaNia RAID driver behind \\.\BeltaNia. It answers the extent and set number
 * requests from the RaidSet elements of the machine file, each holding its Extent elements.
 */
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

using NativeIO;

namespace Devices
{
    class RaidDriver
    {
        static readonly int IOCTL_GET_RAID_EXTENTS_FROM_DISK_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.UNKNOWN, 2048, METHOD.BUFFERED, FILE.READ_ACCESS);

        static readonly int IOCTL_GET_RAID_EXTENTS_FROM_RAID_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.UNKNOWN, 2049, METHOD.BUFFERED, FILE.READ_ACCESS);

        static readonly int IOCTL_TRY_GET_RAID_SET_NUMBER = Ioctl.CTL_CODE(FILE_DEVICE.UNKNOWN, 0x910, METHOD.BUFFERED, FILE.ANY_ACCESS);

        /// <summary>
        /// VOLUME_DISK_EXTENTS is a four-byte count and four bytes of padding; each DISK_EXTENT
        /// after it holds the disk number at 0, the starting offset at 8 and the length at 16.
        /// </summary>
        const int VolumeDiskExtentsSize = 8;
        const int DiskExtentSize = 24;

        readonly XElement[] _raidSets;

        public RaidDriver(XElement[] raidSets)
        {
            _raidSets = raidSets;
        }

        /// <summary>
        /// Every request carries a four-byte number; an extent request for which no set fits is
        /// refused.
        /// </summary>
        public bool DeviceIoControl(int ioctl, HGlobal input, HGlobal output)
        {
            var number = Marshal.ReadInt32(input.Handle);

            if (ioctl == IOCTL_TRY_GET_RAID_SET_NUMBER)
            {
                var virtualDiskSet = _raidSets.FirstOrDefault(raidSet => (int)raidSet.Attribute("VirtualDisk") == number);
                Marshal.WriteInt32(output.Handle, (int?)virtualDiskSet?.Attribute("Number") ?? -1);
                return true;
            }

            XElement match;
            if (ioctl == IOCTL_GET_RAID_EXTENTS_FROM_RAID_NUMBER)
                match = _raidSets.FirstOrDefault(raidSet => (int)raidSet.Attribute("Number") == number);
            else if (ioctl == IOCTL_GET_RAID_EXTENTS_FROM_DISK_NUMBER)
                match = _raidSets.FirstOrDefault(raidSet => raidSet.Elements("Extent").Any(extent => (int)extent.Attribute("Disk") == number));
            else
                return false;

            if (match == null)
                return false;

            var extents = match.Elements("Extent").ToArray();
            Marshal.WriteInt32(output.Handle, extents.Length);
            for (var index = 0; index < extents.Length; index++)
            {
                var diskExtent = output.Handle + VolumeDiskExtentsSize + index * DiskExtentSize;
                Marshal.WriteInt32(diskExtent, 0, (int)extents[index].Attribute("Disk"));
                Marshal.WriteInt64(diskExtent, 8, (long)extents[index].Attribute("Offset"));
                Marshal.WriteInt64(diskExtent, 16, (long)extents[index].Attribute("Length"));
            }

            return true;
        }
    }
}
