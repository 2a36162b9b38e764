/*
 * The sample machine of stubs/ as the tests load it, and the ids of the devices they use. The
 * stand-in devices behind paths are registered statically, so the tests run one at a time.
 */
using System;
using System.IO;
using System.Xml.Linq;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeNor.Tests
{
    static class Machine
    {
        public const string RootComplex = @"ACPI\PNP0A08\0";
        public const string Dock = @"PCI\VEN_FFF1&DEV_7D01\4&2&0";
        public const string StorageController = @"PCI\VEN_FFF1&DEV_7D02\5&3&0";
        public const string Disk = @"SCSI\DISK&VEN_FFF1&PROD_DISK\6&4&0";
        public const string Hub = @"USB\VID_FFF1&PID_0411\5&6&1";
        public const string CompanionHub = @"USB\VID_FFF1&PID_0411\5&6&2";
        public const string HubDevice = @"USB\VID_FFF2&PID_0001\0001";
        public const string CompositeDevice = @"USB\VID_FFF3&PID_0001\0002";

        public const string DockName = "IXDEFEN Thunderbolt Dock";
        public const string HubName = "IXDEFEN USB Hub";

        public static XElement Load() => XElement.Load(Path.Combine(AppContext.BaseDirectory, "machine.xml"));
    }
}
