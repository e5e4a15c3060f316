/*
 * Drives one NetDiagnostics per test through the simulated network. Each test writes a network
 * file and starts discovery on its own adapter name. It waits until the devices read come from
 * that file, then checks networks, devices, notifications or saved results. Expected texts are
 * resource keys such as NotificationNoRouter. The Scan helper keeps the needed order: write, list
 * networks, start, wait, build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;
using MD = ManagedDisco;
using static NetworkInfo.Tests.SimulatedNetwork;

namespace NetworkInfo.Tests
{
  /// <summary>
  /// The jobs of NetDiagnostics, as a caller runs them. Under the test runner the entry assembly
  /// holds no resources, so each text is its key. Each test disposes what it started, as a caller
  /// does, so that no finalizer drops the shared discovery under a later test.
  /// </summary>
  public class NetDiagnosticsTests : IDisposable
  {
    /// <summary>
    /// Passing false leaves discovery off until Start; AutoStartStartsDiscovery shows that true
    /// starts it in the constructor.
    /// </summary>
    private readonly NetDiagnostics _diagnostics = new NetDiagnostics(false);
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh adapter name. Only
    /// devices discovered through that name belong to the test.
    /// </summary>
    private readonly string _adapter = NewAdapterName();

    public void Dispose()
    {
      _diagnostics.Dispose();
    }

    private MD.Device Local(MD.Adapter adapter)
    {
      MD.Device local = Device("local", MD.DeviceType.COMPUTER, _adapter, adapter);
      local.local = true;
      local.softwareList = new[] { new MD.Software { type = MD.SoftwareType.ANTIVIRUS, description = "Defender" } };
      return local;
    }

    private MD.Device[] Home()
    {
      return new[]
      {
        Local(Adapter(_adapter, "192.168.1.10")),
        Device("router", MD.DeviceType.ROUTER, _adapter, Adapter("lan", "192.168.1.1")),
        Device("internet", MD.DeviceType.INTERNET, _adapter, Adapter("wan", "203.0.113.1")),
      };
    }

    private Network Scan(params MD.Device[] devices)
    {
      // The file is written first so that GetNetworkList and discovery read this test's devices.
      // Waiting before BuildScanResults keeps devices from an earlier file out of the results.
      Write(devices);
      Network network = _diagnostics.GetNetworkList().Single(n => n.Name == _adapter);
      _diagnostics.Start(_adapter);
      Assert.True(WaitForDiscovery(_diagnostics));
      _diagnostics.BuildScanResults(network, DateTime.Now.Ticks);
      return network;
    }

    private List<string> NotificationNames()
    {
      return _diagnostics.GetNotificationList(null, 0).Select(n => n.Name).ToList();
    }

    [Fact]
    public void GetNetworkListNamesActiveAdapters()
    {
      string wired = NewAdapterName();
      MD.Adapter wireless = Adapter(NewAdapterName(), "192.168.2.10", MD.AdapterType.WIRELESS);
      wireless.wireless = new MD.Wireless { ssid = "HomeNet" };
      MD.Adapter gateway = Adapter(NewAdapterName(), "192.168.3.10");
      gateway.status = MD.AdapterStatus.ADAPTER_STATUS_IS_INTERNET_GATEWAY;
      MD.Adapter down = Adapter(NewAdapterName(), "192.168.4.10");
      down.status = MD.AdapterStatus.ADAPTER_STATUS_DOWN;
      MD.Device local = Local(Adapter(wired, "192.168.1.10"));
      local.adapterList = new[] { local.adapterList[0], wireless, gateway, down, Adapter("eth0", "10.0.0.2") };
      Write(local);

      List<Network> networks = _diagnostics.GetNetworkList();

      // The down adapter is left out. The gateway-status adapter is still listed as a wired
      // network. The eth0 adapter appears under its own name rather than a text key.
      Assert.Equal(new[] { "NetworkWIRED", "NetworkWIRELESS HomeNet", "NetworkWIRED 3", "eth0" }, networks.Select(n => n.DisplayName));
      Assert.Equal(new[] { wired, "192.168.1.10", "255.255.255.0" }, new[] { networks[0].Name, networks[0].IPAddress, networks[0].SubnetMask });
    }

    [Fact]
    public void StartFindsTheDevicesOfItsAdapter()
    {
      Write(Home().Concat(new[] { Device("elsewhere", MD.DeviceType.COMPUTER, NewAdapterName(), Adapter("x", "192.168.1.5")) }).ToArray());

      _diagnostics.Start(_adapter);

      Assert.True(WaitForDiscovery(_diagnostics));
      // Three, not four: the elsewhere device was discovered through another adapter.
      Assert.Equal(3, _diagnostics.GetNetworkDeviceCount());
    }

    [Fact]
    public void StartWithoutAdapterFindsEveryDevice()
    {
      Write(Home().Concat(new[] { Device("elsewhere", MD.DeviceType.COMPUTER, NewAdapterName(), Adapter("x", "192.168.1.5")) }).ToArray());

      _diagnostics.Start();

      Assert.True(_diagnostics.IsStarted);
      Assert.True(WaitForDiscovery(_diagnostics));
      // With no adapter named, discovery takes all four devices in the file.
      Assert.Equal(4, _diagnostics.GetNetworkDeviceCount());
    }

    [Fact]
    public void AutoStartStartsDiscovery()
    {
      Write(Home());

      using (NetDiagnostics diagnostics = new NetDiagnostics(true))
      {
        Assert.True(diagnostics.IsStarted);
        Assert.True(WaitForDiscovery(diagnostics));
      }
    }

    [Fact]
    public void GetDeviceListXmlWritesTheDiscoveredDevices()
    {
      Write(Home());
      _diagnostics.Start(_adapter);
      Assert.True(WaitForDiscovery(_diagnostics));

      // Devices come out in file order under DeviceList, whose length attribute counts them.
      XElement xml = XElement.Parse(_diagnostics.GetDeviceListXml(false));

      Assert.Equal("3", xml.Element("DeviceList").Attribute("length").Value);
      Assert.Equal(new[] { "local", "router", "internet" }, xml.Descendants("Device").Select(d => d.Element("guid").Value));
      Assert.True(IPAddressExtensions.IsInSameSubnet(xml, IPAddress.Parse("203.0.113.9"), IPAddress.Parse("255.255.255.0")));
    }

    [Fact]
    public void BuildScanResultsKeepsTheNetworksDevicesOnceEach()
    {
      Scan(Home().Concat(new[]
      {
        Device("router", MD.DeviceType.COMPUTER, _adapter, Adapter("lan", "192.168.1.1")),
        Device("printer", MD.DeviceType.PRINTER, _adapter, Adapter("lan", "192.168.1.20")),
        Device("printer", MD.DeviceType.COMPUTER, _adapter, Adapter("lan", "192.168.1.20")),
        Device("far", MD.DeviceType.COMPUTER, _adapter, Adapter("lan", "10.0.0.5")),
        Device("elsewhere", MD.DeviceType.COMPUTER, NewAdapterName(), Adapter("lan", "192.168.1.30")),
      }).ToArray());

      List<Device> devices = _diagnostics.GetDeviceList(null);

      // The first entry of each guid is kept (router stays ROUTER, printer stays PRINTER). far is
      // dropped as outside the subnet and elsewhere as another adapter's device.
      Assert.Equal(new[] { "local COMPUTER", "router ROUTER", "internet INTERNET", "printer PRINTER" },
                   devices.Select(d => d.UniqueIdentifier + " " + d.Type));
      Assert.Equal("192.168.1.10", devices[0].AdapterIPAddress);
    }

    [Fact]
    public void BuildScanResultsWithoutNetworkGivesTheLocalDeviceAndNoNetwork()
    {
      Write(Home());

      // No Start here: with a null network the local device comes straight from the file, and no
      // other device is listed.
      _diagnostics.BuildScanResults(null, DateTime.Now.Ticks);

      Assert.Equal(new[] { "local" }, _diagnostics.GetDeviceList(null).Select(d => d.UniqueIdentifier));
      Assert.Contains("NotificationNoNetwork", NotificationNames());
    }

    private MD.Device Laptop(int signalStrength, string radioType)
    {
      MD.Adapter adapter = Adapter("wlan", "192.168.1.30", MD.AdapterType.WIRELESS);
      adapter.wireless = new MD.Wireless { signalStrength = signalStrength, radioType = radioType };
      return Device("laptop", MD.DeviceType.COMPUTER, _adapter, adapter);
    }

    private MD.Device Nas(int bandwidth)
    {
      MD.Adapter adapter = Adapter("lan", "192.168.1.50");
      adapter.bandwidth = bandwidth;
      return Device("nas", MD.DeviceType.COMPUTER, _adapter, adapter);
    }

    [Fact]
    public void NotificationsOfAHealthyNetwork()
    {
      // These values sit on the thresholds: signal 20, 802.11n and bandwidth 10000000 raise none
      // of the link notifications.
      Scan(Home().Concat(new[] { Laptop(20, "802.11n"), Nas(10000000) }).ToArray());

      List<string> names = NotificationNames();

      Assert.Contains("NotificationAntiVirus", names);
      Assert.DoesNotContain("NotificationNoNetwork", names);
      Assert.DoesNotContain("NotificationNoInternet", names);
      Assert.DoesNotContain("NotificationNoRouter", names);
      Assert.DoesNotContain("NotificationSelfAssignedIP", names);
      Assert.DoesNotContain("NotificationSlowNetwork", names);
      Assert.DoesNotContain("NotificationWirelessSignal", names);
      Assert.DoesNotContain("NotificationWIFIOld", names);
    }

    [Fact]
    public void NotificationsFromTheSettings()
    {
      // One below each threshold (19, 9999999) and the older 802.11b raise them. The laptop lists
      // no supported radios, which brings the single-band notice.
      Scan(Home().Concat(new[] { Laptop(19, "802.11b"), Nas(9999999) }).ToArray());

      List<string> names = NotificationNames();

      Assert.Contains("NotificationSlowNetwork", names);
      Assert.Contains("NotificationWirelessSignal", names);
      Assert.Contains("NotificationWIFIOld", names);
      Assert.Contains("NotificationWIFISingleBand", names);
    }

    [Fact]
    public void NotificationsOfALoneSelfAssignedDevice()
    {
      // A lone local device on a 169.254 self-assigned address has no router or internet device
      // beside it.
      MD.Adapter selfAssigned = Adapter(_adapter, "169.254.3.4");
      selfAssigned.selfAssignedIp = true;
      MD.Device lone = Local(selfAssigned);
      lone.softwareList = null;
      Scan(lone);

      List<string> names = NotificationNames();

      Assert.Contains("NotificationNoInternet", names);
      Assert.Contains("NotificationNoRouter", names);
      Assert.Contains("NotificationSelfAssignedIP", names);
      Assert.DoesNotContain("NotificationAntiVirus", names);
    }

    [Fact]
    public void ADeviceMissingSinceTheLastSavedScanIsOffline()
    {
      Scan(Home().Concat(new[] { Device("printer", MD.DeviceType.PRINTER, _adapter, Adapter("lan", "192.168.1.20")) }).ToArray());
      // Saving after the scan with the printer gives the next scan a result to compare against.
      _diagnostics.SaveResult();

      Scan(Home());

      // The offline notification carries the missing device's name before its key, and only the
      // printer gets one.
      Assert.Equal(new[] { "printer NotificationOffline" }, NotificationNames().Where(n => n.EndsWith("Offline")));
    }

    [Fact]
    public void SaveResultThenLoadResultLastForTheSameNetwork()
    {
      Network network = Scan(Home());
      string fileName = _diagnostics.SaveResult();

      // The saved result has the network's three devices and remembers the selected adapter.
      Result last = _diagnostics.LoadResultLast(network, DateTime.Now.Ticks);

      Assert.Equal(new[] { "local", "router", "internet" }, last.DeviceList.Select(d => d.UniqueIdentifier));
      Assert.Equal(_adapter, last.SelectedNetwork.Name);
      Assert.Contains("<ResultId>", NetDiagnostics.LoadResultXml(fileName));
      // Another adapter name with the same address and mask finds no saved result, so matching
      // goes beyond address and subnet.
      Assert.Null(_diagnostics.LoadResultLast(new Network(NewAdapterName()) { IPAddress = "192.168.1.10", SubnetMask = "255.255.255.0" }, DateTime.Now.Ticks));
      // SaveResult names the file by ticks. Asking with those same ticks finds no saved result.
      Assert.Null(_diagnostics.LoadResultLast(network, long.Parse(fileName.Replace(".xml", ""))));
    }
  }
}
