// Stand-in for the outside ManagedDisco discovery library, which cannot be had here. It does no
// network discovery: it simulates a network read from the XML file named by the environment
// variable MANAGEDDISCO_NETWORK (an ArrayOfDevice, as XmlSerializer writes Device[]).
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ManagedDisco
{
  public class ManagedDiscoLib : IDisposable
  {
    private const string NetworkFileVariable = "MANAGEDDISCO_NETWORK";

    private readonly object _lock = new object();
    private Device[] _found = new Device[0];

    /// <summary>
    /// Finds every device of the simulated network.
    /// </summary>
    public void startDiscovery()
    {
      Found(ReadNetwork());
    }

    /// <summary>
    /// Finds the devices of the simulated network that were discovered through the named adapter.
    /// </summary>
    public void startDiscovery(string adapterName)
    {
      Found(ReadNetwork().Where(d => d.discoveryAdapter == adapterName).ToArray());
    }

    /// <summary>
    /// Discovery here completes within start, so nothing is left running; what was found is kept.
    /// </summary>
    public void stopDiscovery()
    {
    }

    public void restartDiscovery(string adapterName)
    {
      stopDiscovery();
      startDiscovery(adapterName);
    }

    public Adapter[] getLocalAdapters()
    {
      Device local = getLocalDevice();
      return local == null ? new Adapter[0] : local.adapterList;
    }

    public Device getLocalDevice()
    {
      return ReadNetwork().FirstOrDefault(d => d.local);
    }

    /// <summary>
    /// The devices found by the last start; empty before any start.
    /// </summary>
    public Device[] getNetworkDevices()
    {
      lock (_lock)
      {
        return _found;
      }
    }

    public void Dispose()
    {
      stopDiscovery();
    }

    private void Found(Device[] devices)
    {
      lock (_lock)
      {
        _found = devices;
      }
    }

    private static Device[] ReadNetwork()
    {
      string fileName = Environment.GetEnvironmentVariable(NetworkFileVariable);
      if (string.IsNullOrEmpty(fileName))
      {
        throw new InvalidOperationException(NetworkFileVariable + " names no network file");
      }
      using (FileStream stream = File.OpenRead(fileName))
      {
        Device[] devices = (Device[])new XmlSerializer(typeof(Device[])).Deserialize(stream);
        foreach (Device device in devices)
        {
          device.hardwareList = device.hardwareList ?? new Hardware[0];
          device.softwareList = device.softwareList ?? new Software[0];
          device.adapterList = device.adapterList ?? new Adapter[0];
          foreach (Adapter adapter in device.adapterList)
          {
            adapter.supportedRadios = adapter.supportedRadios ?? new string[0];
          }
        }
        return devices;
      }
    }
  }
}
