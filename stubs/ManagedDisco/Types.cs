// Stand-in for the outside ManagedDisco discovery library: the data it reports, as public fields
// (the callers walk public fields by reflection) that the simulated network file fills.
namespace ManagedDisco
{
  /// <summary>
  /// Plain data for discovered devices: their adapters, wireless link, model, vendor, hardware,
  /// software and state. The types hold public fields and no logic, so XmlSerializer can write and
  /// read them as the simulated network file.
  /// </summary>
  public enum DeviceType { COMPUTER, PRINTER, ROUTER, GATEWAY, GATEWAYWIRELESS, ACCESSPOINTWIRELESS, INTERNET }
  public enum AdapterType { WIRED, WIRELESS }
  public enum AdapterStatus { ADAPTER_STATUS_ACTIVE, ADAPTER_STATUS_IS_INTERNET_GATEWAY, ADAPTER_STATUS_DOWN }
  public enum HardwareType { PROCESSOR, MEMORY }
  public enum SoftwareType { OPERATING_SYSTEM, ANTIVIRUS }

  public class Device
  {
    public string guid;
    public string hostname;
    public string netbios;
    public string extension;
    public string discoveryAdapter;
    public int seq;
    public bool local;
    public DeviceType type;
    public Model model;
    public Vendor vendor;
    public DeviceState state;
    public Hardware[] hardwareList;
    public Software[] softwareList;
    public Adapter[] adapterList;
  }

  public class Adapter
  {
    public string name;
    public string ipAddress;
    public string subnetMask;
    public string macAddress;
    public string speed;
    public AdapterStatus status;
    public AdapterType type;
    public Wireless wireless;
    public bool selfAssignedIp;
    public int bandwidth;
    public string[] supportedRadios;
  }

  public class Wireless
  {
    public string name;
    public string ssid;
    public string radioType;
    public int signalStrength;
  }

  public class Model
  {
    public string name;
    public string number;
    public string description;
    public string revision;
    public string serialNumber;
    public string presentationURL;
  }

  public class Vendor
  {
    public string id;
    public string name;
    public string email;
    public string phone;
    public string url;
  }

  public class Hardware
  {
    public HardwareType type;
    public string description;
    public Vendor vendor;
  }

  public class Software
  {
    public SoftwareType type;
    public string description;
    public string version;
    public Vendor vendor;
  }

  public class DeviceState
  {
    public string status;
    public string freeSpace;
    public string smart;
    public string temperature;
    public string volume;
  }
}
