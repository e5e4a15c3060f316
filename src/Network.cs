using System;

namespace NetworkInfo
{
  /// <summary>
  /// Class that represents a network device and its properties such
  /// as name of network, display name of network, network IP address
  /// and network IP address subnet mask.
  /// </summary>
  [Serializable]
  public class Network
  {
    /// <summary>
    /// Name of the network interface (ie. Local Net)
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Display name of the network (ie. Local Net)
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// IP Address of the network (ie. 172.31.5.80)
    /// </summary>
    public string IPAddress { get; set; }

    /// <summary>
    /// IP Address subnet mask of the network (ie. 255.255.255.0)
    /// </summary>
    public string SubnetMask { get; set; }
    
    /// <summary>
    /// The parameterless constructor is kept for serialization.
    /// </summary>
    public Network() { }
    public Network(string name)
    {
      Name = name;
      // Display name starts equal to the name until set otherwise.
      DisplayName = name;
    }
  }
}
