using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using MD = ManagedDisco;

namespace NetworkInfo.Tests
{
  /// <summary>
  /// Writes the network file that the discovery stand-in reads, and waits for a started discovery.
  /// </summary>
  internal static class SimulatedNetwork
  {
    private static string _file;

    /// <summary>
    /// Each device's extension is set to the file's name, which shows what a discovery has read.
    /// </summary>
    public static void Write(params MD.Device[] devices)
    {
      if (_file != null)
      {
        File.Delete(_file);
      }
      string file = _file = Path.GetTempFileName();
      foreach (MD.Device device in devices)
      {
        device.extension = file;
      }
      using (FileStream stream = File.Create(file))
      {
        new XmlSerializer(typeof(MD.Device[])).Serialize(stream, devices);
      }
      Environment.SetEnvironmentVariable("MANAGEDDISCO_NETWORK", file);
    }

    public static string NewAdapterName()
    {
      return "{" + Guid.NewGuid().ToString().ToUpper() + "}";
    }

    public static MD.Adapter Adapter(string name, string ipAddress, MD.AdapterType type = MD.AdapterType.WIRED)
    {
      return new MD.Adapter { name = name, ipAddress = ipAddress, subnetMask = "255.255.255.0", type = type };
    }

    public static MD.Device Device(string guid, MD.DeviceType type, string discoveryAdapter, params MD.Adapter[] adapters)
    {
      return new MD.Device { guid = guid, hostname = guid, type = type, discoveryAdapter = discoveryAdapter, adapterList = adapters };
    }

    /// <summary>
    /// Discovery runs on its own thread and the stand-in keeps the last devices found, so this waits
    /// until the devices found come from the last file written, and says whether they did.
    /// </summary>
    public static bool WaitForDiscovery(NetDiagnostics diagnostics)
    {
      DateTime until = DateTime.Now.AddSeconds(10);
      while (!diagnostics.GetDeviceListXml(false).Contains(">" + _file + "</extension>"))
      {
        if (DateTime.Now > until)
        {
          return false;
        }
        Thread.Sleep(20);
      }
      return true;
    }
  }
}
