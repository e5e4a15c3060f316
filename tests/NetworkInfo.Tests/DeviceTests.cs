/*
 * Tests of the Device wrapper, which is built from a discovery record plus two addresses (passed
 * as sameSubnet and selected in these tests). Each test builds a record through the
 * SimulatedNetwork helpers and changes only the fields under test. It then reads one derived
 * property, so each row traces one fallback.
 */
using Xunit;
using MD = ManagedDisco;
using static NetworkInfo.Tests.SimulatedNetwork;

namespace NetworkInfo.Tests
{
  public class DeviceTests
  {
    /// <summary>
    /// Only the vendor's name is set, since that is the part AntiVirus falls back on.
    /// </summary>
    private static MD.Software Software(MD.SoftwareType type, string description, string vendor, string version = null)
    {
      return new MD.Software { type = type, description = description, version = version, vendor = new MD.Vendor { name = vendor } };
    }

    [Theory]
    [InlineData("host", "Model", "X1", "host")]
    [InlineData(null, "Model", "X1", "Model/X1")]
    [InlineData(null, "Router", "ROUTER", "Router")]
    [InlineData(null, "Model", null, "Model")]
    [InlineData(null, null, null, "Printer")]
    public void NameFallsBackFromHostToModelToType(string hostname, string modelName, string modelNumber, string expected)
    {
      MD.Device device = Device("d", MD.DeviceType.PRINTER, "a");
      // The Device helper sets the hostname to the guid, so it is overwritten here for the
      // null-host rows.
      device.hostname = hostname;
      device.model = new MD.Model { name = modelName, number = modelNumber };

      Assert.Equal(expected, new Device(device, "", null).Name);
    }

    [Theory]
    [InlineData("Linux", "6.1.7601", "Linux")]
    [InlineData(null, "6.1.7601", "Windows 7")]
    [InlineData(null, "6.0.6002", "Windows Vista")]
    public void OperatingSystemIsTheFirstEntryNamedFromItsVersion(string description, string version, string expected)
    {
      MD.Device device = Device("d", MD.DeviceType.COMPUTER, "a");
      // The antivirus entry comes first to show it is skipped, and the second operating system
      // entry shows that only the first one counts. With no description, the version 6.1.7601 is
      // named Windows 7.
      device.softwareList = new[]
      {
        Software(MD.SoftwareType.ANTIVIRUS, "Defender", "Microsoft"),
        Software(MD.SoftwareType.OPERATING_SYSTEM, description, "Microsoft", version),
        Software(MD.SoftwareType.OPERATING_SYSTEM, "Other", "Other"),
      };

      Assert.Equal(expected, new Device(device, "", null).OperatingSystem);
    }

    [Fact]
    public void AntiVirusJoinsDescriptionsOrElseVendors()
    {
      MD.Device device = Device("d", MD.DeviceType.COMPUTER, "a");
      // The expected "Defender,Vendor" traces each rule: descriptions are joined with a bare
      // comma, the OS entry is passed over, and a null description falls back to the vendor name.
      // An entry with neither is dropped.
      device.softwareList = new[]
      {
        Software(MD.SoftwareType.ANTIVIRUS, "Defender", "Microsoft"),
        Software(MD.SoftwareType.OPERATING_SYSTEM, "Windows", "Microsoft"),
        Software(MD.SoftwareType.ANTIVIRUS, null, "Vendor"),
        Software(MD.SoftwareType.ANTIVIRUS, null, null),
      };

      Assert.Equal("Defender,Vendor", new Device(device, "", null).AntiVirus);
    }

    [Theory]
    [InlineData("192.168.1.3", "192.168.1.9", "192.168.1.3")]
    [InlineData("", "192.168.1.2", "192.168.1.2")]
    [InlineData("", "192.168.1.9", "192.168.1.3")]
    [InlineData("10.1.1.1", "192.168.1.9", "10.0.0.1")]
    public void AdapterIsTheOneInTheSubnetOrOnTheSelectedAddress(string sameSubnet, string selected, string expected)
    {
      MD.Device device = Device("d", MD.DeviceType.COMPUTER, "a",
        Adapter("a0", "10.0.0.1"), Adapter("a1", "192.168.1.2"), Adapter("a2", "192.168.1.3"));

      Assert.Equal(expected, new Device(device, sameSubnet, selected).AdapterIPAddress);
      // Without a selected address no adapter is picked, whatever the same-subnet argument is.
      Assert.Null(new Device(device, sameSubnet, null).AdapterIPAddress);
    }

    [Fact]
    public void WirelessAdapterGivesItsSignalAndRadios()
    {
      MD.Adapter adapter = Adapter("w", "192.168.1.2", MD.AdapterType.WIRELESS);
      adapter.wireless = new MD.Wireless { name = "wlan", signalStrength = 15, radioType = "802.11g" };
      adapter.supportedRadios = new[] { "802.11b", "802.11g" };

      Device device = new Device(Device("d", MD.DeviceType.COMPUTER, "a", adapter), "192.168.1.2", "192.168.1.9");

      // ConnectionType is the adapter type's enum name. The supported radios are joined with a
      // comma and a space, unlike the bare comma used for AntiVirus.
      Assert.Equal(new object[] { "WIRELESS", "wlan", 15, "802.11g", "802.11b, 802.11g" },
                   new object[] { device.ConnectionType, device.WirelessName, device.WirelessStrength, device.WirelessRadioType, device.WirelessSupportedRadioTypes });
    }
  }
}
