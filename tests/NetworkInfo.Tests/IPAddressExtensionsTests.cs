/*
 * Tests of the IPAddress extension methods against a /24 mask. They cover network and broadcast
 * addresses, the subnet checks over strings, addresses, adapter arrays and device XML, and the
 * choice of an adapter's address within a subnet.
 */
using System;
using System.Net;
using System.Xml.Linq;
using Xunit;
using MD = ManagedDisco;
using static NetworkInfo.Tests.SimulatedNetwork;

namespace NetworkInfo.Tests
{
  public class IPAddressExtensionsTests
  {
    private static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");

    [Fact]
    public void NetworkAndBroadcastAddressesFollowTheMask()
    {
      IPAddress address = IPAddress.Parse("192.168.1.77");

      Assert.Equal(IPAddress.Parse("192.168.1.0"), address.GetNetworkAddress(Mask));
      Assert.Equal(IPAddress.Parse("192.168.1.255"), address.GetBroadcastAddress(Mask));
      // An IPv6 mask cannot be laid over an IPv4 address, so both calls reject it with
      // ArgumentException.
      Assert.Throws<ArgumentException>(() => address.GetNetworkAddress(IPAddress.IPv6Any));
      Assert.Throws<ArgumentException>(() => address.GetBroadcastAddress(IPAddress.IPv6Any));
    }

    [Theory]
    [InlineData("192.168.1.77", "192.168.1.1", true)]
    [InlineData("192.168.2.77", "192.168.1.1", false)]
    public void IsInSameSubnetComparesNetworks(string address, string address2, bool expected)
    {
      // The same pairs go through the string, IPAddress and adapter-array overloads, which must
      // agree.
      Assert.Equal(expected, address.IsInSameSubnet(address2, "255.255.255.0"));
      Assert.Equal(expected, IPAddress.Parse(address).IsInSameSubnet(IPAddress.Parse(address2), Mask));
      Assert.Equal(expected, new[] { Adapter("a", address) }.IsInSameSubnet(IPAddress.Parse(address2), Mask));
    }

    [Theory]
    [InlineData("192.168.1.2", "192.168.1.2")]
    [InlineData("192.168.1.9", "192.168.1.3")]
    [InlineData("10.0.0.9", "")]
    public void IsInSameSubnetIPAddressPrefersTheExactAddressElseTheLast(string address, string expected)
    {
      MD.Adapter[] adapters = { Adapter("a0", "10.1.0.1"), Adapter("a1", "192.168.1.2"), Adapter("a2", "192.168.1.3") };

      // An adapter on the exact address wins. Otherwise the last adapter in the subnet wins (.9
      // gives .3, not .2). With none in the subnet the result is an empty string, not null.
      Assert.Equal(expected, adapters.IsInSameSubnetIPAddress(IPAddress.Parse(address), Mask));
    }

    [Fact]
    public void IsInSameSubnetOfXmlPassesOverAnAdapterWithoutAddress()
    {
      XElement xml = XElement.Parse("<Device><AdapterList><Adapter><ipAddress>192.168.1.2</ipAddress></Adapter><Adapter /></AdapterList></Device>");

      // The second Adapter element has no ipAddress, yet the check does not throw and still finds
      // the first one in the subnet.
      Assert.True(IPAddressExtensions.IsInSameSubnet(xml, IPAddress.Parse("192.168.1.9"), Mask));
    }
  }
}
