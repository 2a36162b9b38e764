/*
 * Stores an address as a fixed sequence of integer parts parsed from comma-separated, prefixed
 * text. Addresses are compared part by part, and -1 in either address acts as a wildcard for that
 * part.
 */
using System;

namespace DaldeNor
{
	abstract class DeviceAddress : IComparable<DeviceAddress>
	{
		protected DeviceAddress(int[] addressParts)
		{
			AddressParts = addressParts;
		}

		protected int[] AddressParts { get; }

		private static int ParsePart(string value, string prefix)
		{
			value = value.Trim();

			if (!value.StartsWith(prefix))
				throw new ArgumentException("Unrecognized part prefix.");

			value = value.Substring(prefix.Length);

			return Int32.Parse(value);
		}

		/// <summary>
		/// The text needs exactly one comma-separated part per prefix, in the same order. Each part
		/// is trimmed and must start with its prefix; the rest goes to Int32.Parse, which throws on
		/// non-numeric text.
		/// </summary>
		protected static int[] Parse(string value, params string[] prefixes)
		{
			var valueParts = value.Split(new[] {','});

			if (valueParts.Length != prefixes.Length)
				throw new ArgumentException("Wrong number of parts in address.");

			var addressParts = new int[valueParts.Length];

			for (var index = 0; index < addressParts.Length; index++)
			{
				addressParts[index] = ParsePart(valueParts[index], prefixes[index]);
			}

			return addressParts;
		}

		/// <summary>
		/// Parts are compared in order and the first difference decides. A part that is -1 on
		/// either side is skipped, so (0, 28, -1) equals (0, 28, 4).
		/// </summary>
		public int CompareTo(DeviceAddress other)
		{
			for (var index = 0; index < AddressParts.Length; index++)
			{
				if ((AddressParts[index] != -1) && (other.AddressParts[index] != -1))
				{
					if (AddressParts[index] < other.AddressParts[index])
						return -1;

					if (AddressParts[index] > other.AddressParts[index])
						return 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// A -1 part equals any value, so no part can go into the hash: every address hashes
		/// alike, as Equals needs.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DeviceAddress other))
				return false;

			return CompareTo(other) == 0;
		}
	}
}
