/*
 * A recognised Thunderbolt unit with ports. It never claims further devices, so its root set stays
 * the device that first matched.
 */
using System.Xml.Linq;

using Devices;


namespace DaldeNor
{
    internal class ThunderboltDevice : IxdefenPortDevice
    {
        public ThunderboltDevice(XElement deviceElement, IDevice initialDevice) : base(deviceElement, initialDevice)
        {
        }

        protected override bool IsAssociatedDevice(IDevice maybeAssociatedDevice)
        {
            return false;
        }
    }
}
