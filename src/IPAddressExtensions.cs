/*
 * Provides subnet arithmetic on IPAddress values and subnet tests for strings, ManagedDisco
 * adapter arrays and XML adapter lists. Network and broadcast addresses are computed byte by byte
 * from the address and mask, and every IsInSameSubnet overload reduces to comparing two network
 * addresses under one mask. The adapter-array forms scan adapters in order and report either
 * whether any matches or which address matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using NLog;
using ManagedDisco;

namespace NetworkInfo
{
  public static class IPAddressExtensions
  {
    static private Logger logger = LogManager.GetCurrentClassLogger();

    static private string invalidFormatMessage = "Lengths of IP address and subnet mask do not match.";

    public static IPAddress GetBroadcastAddress(this IPAddress address, IPAddress subnetMask)
    {
      byte[] ipAddressBytes = address.GetAddressBytes();
      byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

      if (ipAddressBytes.Length != subnetMaskBytes.Length)
        throw new ArgumentException(invalidFormatMessage);

      byte[] broadcastAddress = new byte[ipAddressBytes.Length];
      for (int i = 0; i < broadcastAddress.Length; i++)
      {
        broadcastAddress[i] = (byte)(ipAddressBytes[i] | (subnetMaskBytes[i] ^ 255));
      }
      return new IPAddress(broadcastAddress);
    }

    public static IPAddress GetNetworkAddress(this IPAddress address, IPAddress subnetMask)
    {
      byte[] ipAddressBytes = address.GetAddressBytes();
      byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
      
      if (ipAddressBytes.Length != subnetMaskBytes.Length)
        throw new ArgumentException(invalidFormatMessage);

      byte[] networkAddress = new byte[ipAddressBytes.Length];
      for (int i = 0; i < networkAddress.Length; i++)
      {
          networkAddress[i] = (byte)(ipAddressBytes[i] & (subnetMaskBytes[i]));
      }
      return new IPAddress(networkAddress);
    }

    public static bool IsInSameSubnet(this IPAddress address, IPAddress address2, IPAddress subnetMask)
    {
      IPAddress network1 = address.GetNetworkAddress(subnetMask);
      IPAddress network2 = address2.GetNetworkAddress(subnetMask);

      return network1.Equals(network2);
    }

    /// <summary>
    /// Not an extension method; the string goes through IPAddress.Parse, which throws
    /// FormatException on malformed text.
    /// </summary>
    public static bool IsInSameSubnet(string address, IPAddress address2, IPAddress subnetMask)
    {
      IPAddress ip1 = IPAddress.Parse(address);
      IPAddress network1 = ip1.GetNetworkAddress(subnetMask);
      IPAddress network2 = address2.GetNetworkAddress(subnetMask);

      return network1.Equals(network2);
    }

    public static bool IsInSameSubnet(this string address, string address2, string subnetMask)
    {
      IPAddress ip1 = IPAddress.Parse(address);
      IPAddress ip2 = IPAddress.Parse(address2);
      IPAddress subnet = IPAddress.Parse(subnetMask);

      IPAddress network1 = ip1.GetNetworkAddress(subnet);
      IPAddress network2 = ip2.GetNetworkAddress(subnet);

      return network1.Equals(network2);
    }

    /// <summary>
    /// Returns true at the first adapter in the subnet and false for a null or empty array; an
    /// adapter address that fails to parse throws.
    /// </summary>
    public static bool IsInSameSubnet(this Adapter[] adapterArray, IPAddress address, IPAddress subnetMask)
    {
      bool result = false;

      if (adapterArray != null)
      {
        foreach (Adapter adapter in adapterArray)
        {
          IPAddress ip = IPAddress.Parse(adapter.ipAddress);
          if (IsInSameSubnet(address, ip, subnetMask))
          {
            result = true;
            break;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the address of a matching adapter, preferring the one equal to address itself;
    /// otherwise the last matching adapter wins, and an empty string means none matched.
    /// </summary>
    public static string IsInSameSubnetIPAddress(this Adapter[] adapterArray, IPAddress address, IPAddress subnetMask)
    {
      string result = "";

      if (adapterArray != null)
      {
        string addressAsString = address.ToString();

        foreach (Adapter adapter in adapterArray)
        {
          IPAddress ip = IPAddress.Parse(adapter.ipAddress);
          if (IsInSameSubnet(address, ip, subnetMask))
          {
            result = adapter.ipAddress;

            // If in same subnet then compare os subnet IP adapters
            if (!string.IsNullOrEmpty(addressAsString) &&
                adapter.ipAddress.Equals(addressAsString))
            {
              break;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Searches all Adapter descendants at any depth; any exception from the query is logged and
    /// yields false.
    /// </summary>
    public static bool IsInSameSubnet(XElement adapterXElement, IPAddress address, IPAddress subnetMask)
    {
      bool result = false;

      try
      {
        // An adapter without an ipAddress element, or with a bad address, is passed over.
        IPAddress ip;
        IEnumerable<XElement> adapters = from device_adapter in adapterXElement.Descendants("Adapter")
                                         where (device_adapter.Element("ipAddress") != null)
                                             && IPAddress.TryParse(device_adapter.Element("ipAddress").Value, out ip)
                                             && address.IsInSameSubnet(ip, subnetMask)
                                         select device_adapter;

        if (adapters.Count() > 0)
        {
          result = true;
        }

      }
      catch (Exception exception)
      {
        logger.ErrorException("IsInSameSubnet", exception);
      }

      return result;
    }

  }
}
