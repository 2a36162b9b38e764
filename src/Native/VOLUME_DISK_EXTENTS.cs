/*
 * Eight-byte header of an extent reply: a count, then padding.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    struct VOLUME_DISK_EXTENTS
    {
        public int NumberOfDiskExtents;
        public int Padding1;
    }
}
