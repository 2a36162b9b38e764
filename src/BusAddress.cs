/*
 * Parses and exposes a three-part address written like "PCI bus 0, device 28, function 4", reading
 * each number by its position.
 */
namespace DaldeNor
{
	class BusAddress : DeviceAddress
	{
		internal BusAddress(params int[] addressParts) : base(addressParts)
		{
		}

		public static BusAddress Parse(string value)
		{
			return new BusAddress(Parse(value, "PCI bus", "device", "function"));
		}

		public int Bus => AddressParts[0];
		public int Device => AddressParts[1];
		public int Function => AddressParts[2];
	}
}
