/*
 * Treats a node as a Thunderbolt device when it is of system class and lies in the local machine
 * container.
 */
using System.Runtime.CompilerServices;
using Devices;
using DaldeNor.Native;
using static Devices.DeviceClasses;
using static Devices.DevicePropertyExtensions;

namespace DaldeNor.Extensions
{
    static class DeviceTypeExtensions
    {
        public static bool IsThunderbolt(this IDevice device)
        {
            if (device.Class.ClassGuid != GUID_DEVCLASS_SYSTEM)
                return false;

            return device.IsInLocalMachineContainer();
        }
    }
}
