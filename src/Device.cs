/*
 * Builds a flat, serializable record of one discovered network device from a ManagedDisco.Device,
 * for display and XML storage. The main constructor copies identity, model and vendor fields, then
 * calls helpers that scan the hardware and software arrays, picks one network adapter, and finally
 * derives Name from values already set, so SetDeviceName has to run last. Failures are logged
 * through the shared static logger instead of being thrown, so a partly filled object can result.
 * DeviceItemDetailListCollection wraps the detail list in a WPF view grouped by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Data;
using System.ComponentModel;
using NLog;
using ManagedDisco;

namespace NetworkInfo
{
  [Serializable]
  public class Device
  {
    [NonSerialized]
    static private Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor; it leaves every property at its
    /// default value.
    /// </summary>
    public Device() { }

    /// <summary>
    /// Chooses the display name in priority order: HostName, then ModelName (with "/ModelNumber"
    /// appended only when the number is present and differs ignoring case), then Type in title
    /// case. For example ModelName "AB" with ModelNumber "ab" gives "AB", with "C1" gives "AB/C1",
    /// and with no host or model a Type of "PRINTER" gives "Printer". Any exception is logged and
    /// Name keeps its previous value.
    /// </summary>
    private void SetDeviceName()
    {
      try
      {
        if( string.IsNullOrEmpty(HostName))
        {
          if( string.IsNullOrEmpty(ModelName))
          {
            Name = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Type.ToLower());
          }
          else
            if(string.IsNullOrEmpty(ModelNumber) ||
               ModelNumber.Equals(ModelName, StringComparison.InvariantCultureIgnoreCase))
          {
            Name = ModelName;
          }
          else
          {
            Name = ModelName + "/" + ModelNumber;
          }
        }
        else
        {
          Name = HostName;
        }
      }
      catch(Exception exception)
      {
        logger.ErrorException("", exception);
      }
    }

    /// <summary>
    /// Fills the processor and memory fields from the hardware array and ignores other types. Each
    /// matching entry overwrites the earlier one, so the last processor and last memory entry win,
    /// while a vendor name is replaced only when that entry has a vendor. A null array leaves these
    /// fields unset.
    /// </summary>
    private void SetHardware(Hardware[] hardwareList)
    {
      if (hardwareList != null)
      {
        foreach (Hardware hardware in hardwareList)
        {
          switch (hardware.type)
          {
            case HardwareType.PROCESSOR:
              HardwareProcessorDescription = hardware.description;
              if (hardware.vendor != null)
              {
                HardwareProcessorVendorName = hardware.vendor.name;
              }
              break;
            case HardwareType.MEMORY:
              HardwareMemoryDescription = hardware.description;
              if (hardware.vendor != null)
              {
                HardwareMemoryVendorName = hardware.vendor.name;
              }
              break;
            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Uses only the first OPERATING_SYSTEM entry, since the loop breaks after it. When that entry
    /// has no description and its vendor name is MICROSOFT in any letter case, a Windows name is
    /// derived from the version string; other versions leave OperatingSystem empty. Exceptions are
    /// logged and fields set before the failure keep their values.
    /// </summary>
    private void SetOperatingSystem(Software[] softwareList)
    {
      try
      {
        if (softwareList != null)
        {
          foreach (Software software in softwareList)
          {
            if (software.type == SoftwareType.OPERATING_SYSTEM)
            {
              OperatingSystemVendorName = software.vendor.name;
              OperatingSystemVersion = software.version;
              OperatingSystem = software.description;
              if(string.IsNullOrEmpty(OperatingSystem) &&
                 OperatingSystemVendorName.ToUpper().Equals("MICROSOFT"))
              {
                // Windows 7 reports versions such as 6.1.7600 and 6.1.7601; any other "6."
                // version falls through to Vista.
                if(OperatingSystemVersion.StartsWith("6.1"))
                {
                  OperatingSystem = "Windows 7";
                }
                else if(OperatingSystemVersion.StartsWith("6."))
                {
                  OperatingSystem = "Windows Vista";
                }
              }
              break;
            }
          }
        }
      }
      catch (Exception exception)
      {
        logger.ErrorException("", exception);
      }
    }

    /// <summary>
    /// Joins the description of each ANTIVIRUS entry, or its vendor name when the description is
    /// empty, with commas and no spaces, skipping entries where both are empty. For instance
    /// entries with descriptions "A" and "" plus vendor "B" give "A,B". Returns an empty string
    /// when nothing matches, or the text gathered so far if an exception is logged.
    /// </summary>
    private string GetAntiVirus(Software[] softwareList)
    {
      string antiVirus = "";
      try
      {
        if (softwareList != null)
        {
          foreach (Software software in softwareList)
          {
            string av = null;
            if (software.type == SoftwareType.ANTIVIRUS)
            {
              av = software.description;
              if (string.IsNullOrEmpty(av))
              {
                av = software.vendor.name;
              }

              if (!string.IsNullOrEmpty(av))
              {
                if (antiVirus.Length > 0)
                {
                  antiVirus += ",";
                }
                antiVirus += av;
              }
            }
          }
        }
      }
      catch (Exception exception)
      {
        logger.ErrorException("", exception);
      }
      return antiVirus;
    }

    /// <summary>
    /// The whole body sits inside one try, so an exception stops the copy at that point and also
    /// skips SetDeviceName. sameSubnetIPAddress narrows which adapters may be chosen and
    /// selectedNetworkIPAddress names the preferred one; adapter data is copied only when the
    /// latter is non-empty.
    /// </summary>
    public Device( ManagedDisco.Device device, string sameSubnetIPAddress, string selectedNetworkIPAddress )
    {
      try
      {
        UniqueIdentifier = device.guid;
        Description = device.hostname;
        Type = device.type.ToString();
        HostName = device.hostname;
        NetBios = device.netbios;
        Seq = device.seq.ToString();
        Extension = device.extension;

        Model model = device.model;
        if(model != null)
        {
          ModelName = model.name;
          ModelNumber = model.number;
          ModelDescription = model.description;
          ModelRevision = model.revision;
          ModelSerialNumber = model.serialNumber;
          ModelPresentationUrl = model.presentationURL;
        }

        ManagedDisco.Vendor vendor = device.vendor;
        if(vendor != null)
        {
          Manufacturer = vendor.name;
          VendorId = vendor.id;
          VendorName = vendor.name;
          VendorEMail = vendor.email;
          VendorPhone = vendor.phone;
          VendorUrl = vendor.url;
        }

        SetHardware(device.hardwareList);

        // Device state has its own try, so a failure reading it is logged under "DeviceState" and
        // the remaining fields are still copied.
        try
        {
          ManagedDisco.DeviceState state = device.state;
          if(state != null)
          {
            DeviceStateStatus = state.status.ToString();
            DeviceStateFreeSpace = state.freeSpace.ToString();
            DeviceStateSmart = state.smart.ToString();
            DeviceStateTemperature = state.temperature.ToString();
            DeviceStateVolume = state.volume.ToString();
          }
        }
        catch (Exception exception)
        {
          logger.ErrorException("DeviceState", exception);
        }

        // Location is set only for the local device; for any other device it stays null.
        if(device.local)
        {
          IsLocal = true;
          Location = ResourceExtension.GetResource("DeviceAttributeLocationValueLocal");
        }

        //
        // Operating System
        //
        SetOperatingSystem( device.softwareList );

        //
        // Anti Virus
        //
        AntiVirus = GetAntiVirus(device.softwareList);



        if (device.adapterList != null &&
            device.adapterList.Length > 0 &&
            !string.IsNullOrEmpty(selectedNetworkIPAddress))
        {
          // find the adapter that has the same subnet IP as our desired network
          int adapterIndex = 0;
          for (int i = 0; i < device.adapterList.Length; i++)
          {
            if (string.IsNullOrEmpty(sameSubnetIPAddress) ||
                device.adapterList[i].ipAddress.Equals(sameSubnetIPAddress))
            {
              adapterIndex = i;
              if (device.adapterList[i].ipAddress.Equals(selectedNetworkIPAddress))
              {
                break;
              }
            }
          }
          AdapterIPAddress = device.adapterList[adapterIndex].ipAddress;
          AdapterIPAddressSelfAssigned = device.adapterList[adapterIndex].selfAssignedIp;
          AdapterMACAddress = device.adapterList[adapterIndex].macAddress;
          AdapterSpeed = device.adapterList[adapterIndex].speed;
          AdapterBandwidth = device.adapterList[adapterIndex].bandwidth;
          ConnectionType = device.adapterList[adapterIndex].type.ToString();
          if (device.adapterList[adapterIndex].type == AdapterType.WIRELESS)
          {
            WirelessName = device.adapterList[adapterIndex].wireless.name;
            int strength = 0;
            // The signal strength goes through its string form; if that does not parse as an
            // integer, strength stays 0.
            Int32.TryParse(device.adapterList[adapterIndex].wireless.signalStrength.ToString(), out strength);
            WirelessStrength = strength;
            WirelessRadioType = device.adapterList[adapterIndex].wireless.radioType;

            WirelessSupportedRadioTypes = string.Join(", ", device.adapterList[adapterIndex].supportedRadios);
          }
          // display the supported radio types even if not a wireless device
          WirelessSupportedRadioTypes = string.Join(", ", device.adapterList[adapterIndex].supportedRadios);
          
        }

        // Set the device listview display name to use
        SetDeviceName();
      }
      catch( Exception exception )
      {
        logger.ErrorException("", exception);
      }
    }


    public string UniqueIdentifier { get; set; }
    public bool IsLocal { get; set; }
    public string Name { get; set; }
    public string Manufacturer { get; set; }

    public string OperatingSystem { get; set; }
    public string OperatingSystemVendorName { get; set; }
    public string OperatingSystemVersion { get; set; }
    public string AntiVirus { get; set; }



    public string Friendly_Name { get; set; }
    public string Description { get; set; }
    public string DeviceGraphic { get; set; }

    public string ConnectionGraphic { get; set; }
    public string ConnectionType { get; set; }
    public string AdapterIPAddress { get; set; }
    public bool AdapterIPAddressSelfAssigned { get; set; }
    public string AdapterMACAddress { get; set; }
    public string AdapterSpeed { get; set; }
    public int AdapterBandwidth { get; set; }

    public string WirelessName { get; set; }
    public int WirelessStrength { get; set; }
    public string WirelessRadioType { get; set; }
    public string WirelessSupportedRadioTypes { get; set; }


    public string Type { get; set; }
    public int TypePriority { get; set; }
    public string HostName { get; set; }
    public string NetBios { get; set; }
    public string Seq { get; set; }
    public string Extension { get; set; }
    public string Location { get; set; }

    public string ModelName { get; set; }
    public string ModelDescription { get; set; }
    public string ModelNumber { get; set; }
    public string ModelRevision { get; set; }
    public string ModelSerialNumber { get; set; }
    public string ModelPresentationUrl { get; set; }

    public string VendorId { get; set; }
    public string VendorName { get; set; }
    public string VendorEMail { get; set; }
    public string VendorPhone { get; set; }
    public string VendorUrl { get; set; }

    public string DeviceStateStatus { get; set; }
    public string DeviceStateFreeSpace { get; set; }
    public string DeviceStateSmart { get; set; }
    public string DeviceStateTemperature { get; set; }
    public string DeviceStateVolume { get; set; }

    public string HardwareProcessorDescription { get; set; }
    public string HardwareProcessorVendorName { get; set; }
    public string HardwareMemoryDescription { get; set; }
    public string HardwareMemoryVendorName { get; set; }


    public List<ItemDetail> DeviceItemDetailList { get; set; }

    [XmlIgnore]
    public ListCollectionView DeviceItemDetailListCollection
    {
      get
      {
        // A new view is built on each get, grouped by each ItemDetail's CategoryName; XmlIgnore
        // keeps this computed property out of XML output.
        ListCollectionView collection = new ListCollectionView(DeviceItemDetailList);
        collection.GroupDescriptions.Add(new PropertyGroupDescription("CategoryName"));
        return collection;
      }
    }

  }
}
