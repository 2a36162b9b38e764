/*
 * Bus, target and LUN address with value equality, parsed from a comma list or from a labelled
 * property string.
 */
using System;
using System.Linq;
using Devices;

namespace DaldeNor
{
    internal class TargetAddress : DeviceAddress
    {
        public TargetAddress(params int[] addressParts) : base(addressParts) { }

        public static TargetAddress ParseXmlValue(string value)
        {
            // "0, 1, 2" gives Bus 0, Target 1, LUN 2; a non-number makes int.Parse throw, and any
            // count other than three throws ArgumentException.
            var parts = value.Split(',').Select(v => v.Trim()).Select(v => int.Parse(v)).ToArray();
            if (parts.Length != 3)
                throw new ArgumentException();
            return new TargetAddress(parts);
        }

        public static TargetAddress ParsePropertyValue(string value)
        {
            return new TargetAddress(Parse(value, new[] { "Bus Number", "Target Id", "LUN" }));
        }

        public int Bus => AddressParts[0];
        public int Target => AddressParts[1];
        public int LUN => AddressParts[2];

        /// <summary>
        /// Consistent with Equals; for example 1, 2, 3 hashes to 1 ^ 2 ^ 3 = 0.
        /// </summary>
        public override int GetHashCode() => Bus ^ Target ^ LUN;

        public override bool Equals(object obj)
        {
            var other = obj as TargetAddress;
            if (other == null)
                return false;

            return Bus.Equals(other.Bus) && Target.Equals(other.Target) && LUN.Equals(other.LUN);
        }
    }
}
