using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NetworkInfo;

namespace NetworkInfo.Example
{
  /// <summary>
  /// Runs NetDiagnostics as the program that loads the library does: the texts, the settings
  /// (App.config) and the logging (NLog.config) come from here. The first argument names the
  /// network to scan by its display name; without it the first network is scanned.
  /// </summary>
  internal static class Program
  {
    private static void Main(string[] args)
    {
      NetDiagnostics diagnostics = new NetDiagnostics(false);

      List<Network> networks = diagnostics.GetNetworkList();
      foreach (Network each in networks)
      {
        Console.WriteLine("Network: {0} ({1} / {2})", each.DisplayName, each.IPAddress, each.SubnetMask);
      }
      Network network = networks.FirstOrDefault(n => args.Length > 0 && n.DisplayName == args[0]) ?? networks.FirstOrDefault();

      if (network != null)
      {
        diagnostics.Start(network.Name);
      }
      else
      {
        diagnostics.Start();
      }
      for (int wait = 0; wait < 100 && diagnostics.GetNetworkDeviceCount() == 0; wait++)
      {
        Thread.Sleep(100);
      }

      long ticks = DateTime.Now.Ticks;
      diagnostics.BuildScanResults(network, ticks);
      foreach (Device device in diagnostics.GetDeviceList(network))
      {
        Console.WriteLine("Device: {0} | {1} | {2} | {3} | {4}", device.Name, device.Type, device.AdapterIPAddress, device.OperatingSystem, device.ConnectionType);
      }
      foreach (Notification notification in diagnostics.GetNotificationList(network, ticks))
      {
        Console.WriteLine("{0}: {1} - {2}", notification.SeverityLevel, notification.Name, notification.Description);
      }

      Console.WriteLine("Saved: " + diagnostics.SaveResult());
      diagnostics.LogGetDeviceList();
      diagnostics.Stop();
      diagnostics.Dispose();
    }
  }
}
