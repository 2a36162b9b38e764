/*
 * Parsing of the addresses that rules and device properties give, and its errors.
 */
using System;

using Xunit;

namespace DaldeNor.Tests
{
    public class AddressTests
    {
        [Fact]
        public void ParsingRejectsMalformedAddresses()
        {
            // The XML form and the labelled property form must give equal addresses, so both
            // parsers read the same three fields in the order bus, target, LUN.
            Assert.Equal(TargetAddress.ParseXmlValue("0, 1, 2"), TargetAddress.ParsePropertyValue("Bus Number 0, Target Id 1, LUN 2"));

            // A missing label, labels out of order or a fourth value raise ArgumentException,
            // while a field that is not a number raises FormatException instead.
            Assert.Throws<ArgumentException>(() => TargetAddress.ParsePropertyValue("Bus Number 0, Target Id 1"));
            Assert.Throws<ArgumentException>(() => TargetAddress.ParsePropertyValue("Bus Number 0, LUN 1, Target Id 2"));
            Assert.Throws<FormatException>(() => TargetAddress.ParsePropertyValue("Bus Number 0, Target Id one, LUN 2"));
            Assert.Throws<ArgumentException>(() => TargetAddress.ParseXmlValue("0, 1, 2, 3"));
            Assert.Throws<FormatException>(() => TargetAddress.ParseXmlValue("0, one, 2"));
        }
    }
}
