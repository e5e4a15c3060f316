using System;
using System.Xml.Serialization;
using NLog;
using ManagedDisco;

namespace NetworkInfo
{
  /// <summary>
  /// This class wraps discovery library functions.  The
  /// main purpose is to encapsulate different parts of the
  /// disocvery library.  Currently it has functions to start
  /// disocvery with or withoug a network name and return the result.
  /// </summary>
  public class Discovery : IDisposable
  {
    static private Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Owns one ManagedDiscoLib for its whole lifetime; every method after Dispose uses that same
    /// instance.
    /// </summary>
    private ManagedDiscoLib _discoLib;
    /// <summary>
    /// Constructor creates an new ManagedDiscoLib object
    /// </summary>
    public Discovery()
    {
      _discoLib = new ManagedDiscoLib();
    }

    /// <summary>
    /// Release any disco lib object
    /// </summary>
    public void Dispose()
    {
      if (_discoLib != null)
      {
        // Discovery is stopped before the library is released so no scan is still running against
        // a disposed object.
        StopDiscovery();

        _discoLib.Dispose();
      }
    }

    /// <summary>
    /// Start discovery on the working network
    /// </summary>
    public void StartDiscoveryNoNetwork()
    {
      _discoLib.startDiscovery();
      logger.Debug("DiscoveryNoNetwork Started");
    }

    /// <summary>
    /// Start discovery on the specified network
    /// </summary>
    /// <param name="adapterName">The address of the network adapter to use</param>
    public void StartDiscovery(object adapterName)
    {
      // A null adapter falls back to discovery on the working network instead of failing.
      if (adapterName != null)
      {
        _discoLib.startDiscovery(adapterName.ToString());
        logger.Debug("Discovery Started:" + adapterName.ToString());
      }
      else
      {
        StartDiscoveryNoNetwork();
      }
    }
    /// <summary>
    /// Stop discovery
    /// </summary>
    public void StopDiscovery()
    {
      _discoLib.stopDiscovery();
      logger.Debug("Discovery Stopped");
    }
    /// <summary>
    /// Stop discovery then start it again on the specified network
    /// </summary>
    /// <param name="adapterName">The address of the network adapter to use</param>
    public void RestartDiscovery(object adapterName)
    {
      // With a null adapter nothing is restarted, unlike StartDiscovery, which falls back.
      if (adapterName != null)
      {
        _discoLib.restartDiscovery(adapterName.ToString());
        logger.Debug("Discovery Restarted");
      }
    }
    /// <summary>
    /// Return discovery library (_discoLib) object.
    /// This will be the list of found devices.
    /// </summary>
    public ManagedDiscoLib GetDiscoLib()
    {
      return _discoLib;
    }
  }
}
