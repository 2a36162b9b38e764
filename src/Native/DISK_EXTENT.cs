/*
 * Native disk extent record of 24 bytes, with padding placing StartingOffset at offset 8.
 */
using System.Runtime.InteropServices;

namespace DaldeNor.Native
{

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct DISK_EXTENT
    {
        public int DiskNumber;
        int Padding1;
        public long StartingOffset;
        public long ExtentLength;
    }
}
