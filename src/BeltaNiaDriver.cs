/*
 * Asks the BeltaNia driver, through its device object, for the disk extents behind a RAID set,
 * found either by set number or by a member disk number. It also maps a virtual disk number to its
 * set number. GetMemberExtents sends a four-byte number and walks the returned extent array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Devices;
using NativeIO;
using static NativeIO.Ioctl;

namespace DaldeNor
{
    public static class BeltaNiaDriver
    {
        /// <summary>
        /// Sets the reply buffer to room for this many extent records.
        /// </summary>
        const int MaxRaidMembers = 256;

        /// <summary>
        /// CTL_CODE combines device type, function number, transfer method and access into one
        /// code; 2048 and 2049 are the first function numbers outside the range Windows reserves.
        /// </summary>
        static readonly int IOCTL_BELTANIA_GET_RAID_EXTENTS_FROM_DISK_NUMBER = CTL_CODE(
        NativeIO.FILE_DEVICE.UNKNOWN,
        2048,
        NativeIO.METHOD.BUFFERED,
                 NativeIO.FILE.READ_ACCESS);

        static readonly int IOCTL_BELTANIA_GET_RAID_EXTENTS_FROM_RAID_NUMBER = CTL_CODE(
        NativeIO.FILE_DEVICE.UNKNOWN,
        2049,
        NativeIO.METHOD.BUFFERED,
        NativeIO.FILE.READ_ACCESS);

        static readonly int BELTANIA_IOCTL_TRY_GET_RAID_SET_NUMBER = CTL_CODE(
          NativeIO.FILE_DEVICE.UNKNOWN,
          0x910,
          NativeIO.METHOD.BUFFERED,
          NativeIO.FILE.ANY_ACCESS);

        public static IEnumerable<Native.DISK_EXTENT> GetMemberExtentsFromRaidNumber(int raidSetNumber) => GetMemberExtents(raidSetNumber, IOCTL_BELTANIA_GET_RAID_EXTENTS_FROM_RAID_NUMBER);

        public static IEnumerable<Native.DISK_EXTENT> GetMemberExtentsFromDiskNumber(int diskNumber) => GetMemberExtents(diskNumber, IOCTL_BELTANIA_GET_RAID_EXTENTS_FROM_DISK_NUMBER);

        /// <summary>
        /// As an iterator, this opens nothing until enumeration starts, and it releases the handle
        /// and buffers when enumeration ends or the enumerator is disposed. If the device cannot be
        /// opened or the request fails, the sequence is empty.
        /// </summary>
        static IEnumerable<Native.DISK_EXTENT> GetMemberExtents(int number, int ioctl)
        {
            if (NativeIO.NativeFile.TryOpenDevice(@"\\.\BeltaNia",
                                                  NativeIO.NativeFile.DeviceAccess.ANY_ACCESS |
                                                  NativeIO.NativeFile.DeviceAccess.READ_ACCESS) is NativeIO.NativeFile file)
            using (file)
            using (var inputBuffer = NativeIO.HGlobal.Alloc(sizeof(int)))
            {
                Marshal.WriteInt32(inputBuffer.Handle, number);

                // Header plus 256 extent records: 8 + 256 * 24 = 6152 bytes.
                var outputBufferSize = Marshal.SizeOf(typeof(Native.VOLUME_DISK_EXTENTS)) +
                                       MaxRaidMembers * Marshal.SizeOf(typeof(Native.DISK_EXTENT));

                using (var outputBuffer = NativeIO.HGlobal.Alloc(outputBufferSize))
                {
                    if (file.TryDeviceIoControl(ioctl, inputBuffer, outputBuffer))
                    {
                        var basePtr = outputBuffer.Handle;
                        var volumeDiskExtents = (Native.VOLUME_DISK_EXTENTS)Marshal.PtrToStructure(basePtr, typeof(Native.VOLUME_DISK_EXTENTS));
                        // The extent records start right after the eight-byte header.
                        var diskExtentPtr = new IntPtr(basePtr.ToInt64() + Marshal.SizeOf(typeof(Native.VOLUME_DISK_EXTENTS)));

                        for (var extentIndex = 0; extentIndex < volumeDiskExtents.NumberOfDiskExtents; extentIndex++)
                        {
                            var diskExtent = (Native.DISK_EXTENT)Marshal.PtrToStructure(diskExtentPtr, typeof(Native.DISK_EXTENT));

                            // Zero-length extents are skipped, but the pointer below still
                            // advances past them so the next record is read from the right place.
                            if (diskExtent.ExtentLength != 0)
                                yield return diskExtent;

                            diskExtentPtr = new IntPtr(diskExtentPtr.ToInt64() + Marshal.SizeOf(typeof(Native.DISK_EXTENT)));
                        }
                    }
                }
            }
        }

        public static int? TryGetRaidSetNumberFromVirtualDiskNumber(int virtualDiskNumber)
        {
            using (var file = NativeFile.OpenDevice(@"\\.\BeltaNia",
                                                    NativeFile.DeviceAccess.ANY_ACCESS))
            {
                var diskNumber = new DISK_NUMBER { DiskNumber = virtualDiskNumber };
                var raidSetNumber = file.DeviceIoControl<DISK_NUMBER, RAID_SET_NUMBER>(BELTANIA_IOCTL_TRY_GET_RAID_SET_NUMBER, diskNumber);
                // -1 becomes null; any other value is returned as the set number.
                if (raidSetNumber.RaidSetNumber != -1)
                    return raidSetNumber.RaidSetNumber;
                else
                    return null;
            }
        }

        /// <summary>
        /// Request and reply payloads for the set-number query, each a single four-byte int.
        /// </summary>
        protected struct DISK_NUMBER
        {
            public int DiskNumber;
        }

        struct RAID_SET_NUMBER
        {
            public int RaidSetNumber;
        }
    }
}
