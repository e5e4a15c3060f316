/*
 * Turns the results of a network discovery library into diagnostics: it lists the active local
 * networks, builds a de-duplicated device list for a chosen network, and derives notifications by
 * comparing that list with the newest matching saved scan. Scans are saved and reloaded as XML in
 * per-user isolated storage. One static Discovery instance is shared by every NetDiagnostics
 * object, and its start and restart calls run on new threads. BuildScanResults must run before
 * GetDeviceList or GetNotificationList return anything, and it builds devices first because the
 * notification pass reads LastResult.DeviceList. ReflectExtension writes any object's public
 * fields as XML so the raw device list can be logged.
 */
using System;
using System.Collections.Generic;
using ManagedDisco;
using System.Linq;
using System.Reflection;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Net;
using System.Configuration;
using NLog;
using System.Threading;

namespace NetworkInfo
{
    /// <summary>
    /// Provides access to an interator which runs through the objects properties and fields and performs actions on them.
    /// Class has been adapted to support iteration into arrays so that it can support the device list.
    /// The intention is that this class can be added into the tool set and used on any project or any objects, not just the networking project.
    /// </summary>
    public static class ReflectExtension
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Text written in place of a null field's value when includeNullValues is true; the field
        /// is then emitted like any string leaf.
        /// </summary>
        private const string _NULL = "(null)";
        private const string _LENGTH = "length";

        /// <summary>
        /// Directory of the assembly that holds this code; BuildDeviceList looks for DeviceType.xml
        /// in this directory.
        /// </summary>
        public static string GetExecutingAssemblyPath()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Serialises reflectedObject into an XML string, wrapping it in a collectionName element
        /// only when that name is non-empty. Any exception is logged and the text written so far is
        /// returned, so callers get a string and never an exception. Example: a Device array with
        /// collectionName "DeviceList" and suffix "List" gives a DeviceList root holding a
        /// DeviceList element with a length attribute and one Device child per entry.
        /// </summary>
        public static string ReflectToXml(object reflectedObject, string collectionName, string collectionSuffix, bool includeNullValues)
        {
            StringBuilder strBld = new StringBuilder();

            try
            {
                // Disposing the writer at the end of the using block flushes its buffered output
                // into strBld, which is why ToString is read only after the block.
                using (XmlWriter writer = XmlWriter.Create(strBld))
                {
                    bool isElementAdded = false;
                    // The flag makes sure the closing element is written only when an opening one
                    // was written.
                    if (!String.IsNullOrEmpty(collectionName))
                    {
                        isElementAdded = true;
                        writer.WriteStartElement(collectionName);
                    }
                    ReflectToXml(reflectedObject, writer, collectionSuffix, includeNullValues);
                    if (isElementAdded)
                    {
                        writer.WriteEndElement();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("XmlWriter", ex);
            }
            return strBld.ToString();
        }

        /// <summary>
        /// Recursive worker. An array becomes one element named after its element type plus
        /// collectionSuffix, with one child per entry. Any other object has each public field
        /// written as a child element, and values that are neither value types nor strings are
        /// recursed into. An exception is logged and this call returns, while the caller goes on
        /// writing.
        /// </summary>
        private static void ReflectToXml(object reflectedObject, XmlWriter writer, string collectionSuffix, bool includeNullValues)
        {
            try
            {
                // A null reflectedObject throws here and the catch below logs it. A null array
                // entry reaches this point, so it produces an empty element and a log entry.
                Type objectType = reflectedObject.GetType();

                if (objectType.IsArray)
                {
                    Array thisObjectList = (Array)reflectedObject;
                    // Replace removes every pair of brackets, so an element type named "Device[]"
                    // with suffix "List" gives the tag DeviceList.
                    writer.WriteStartElement(objectType.Name.Replace("[]", "") + collectionSuffix);
                    if (objectType == null)
                    {
                        writer.WriteAttributeString(_LENGTH, _NULL);
                    }
                    else
                    {
                        // Length is written before any child, so readers know the entry count even
                        // when a child fails partway.
                        writer.WriteAttributeString(_LENGTH, thisObjectList.Length.ToString());
                        foreach (object objectEntry in thisObjectList)
                        {
                            // Every entry is tagged with the declared element type's name, not the
                            // entry's runtime type, so derived entries share one tag.
                            writer.WriteStartElement(objectType.Name.Replace("[]", ""));
                            // Entries that are value types or strings are written as text, as
                            // such fields are below.
                            if ((objectEntry != null) && (objectEntry.GetType().IsValueType || (objectEntry.GetType() == "".GetType())))
                            {
                                writer.WriteString(objectEntry.ToString());
                            }
                            else
                            {
                                // Nested objects and null entries recurse. Failures inside that
                                // call are logged there, and the end element below is still
                                // written.
                                ReflectToXml(objectEntry, writer, collectionSuffix, includeNullValues);
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                else
                {
                    // GetFields with no arguments returns only public fields, both instance and
                    // static. Properties and non-public fields are never written, and reflection
                    // does not guarantee that fields come back in declaration order.
                    FieldInfo[] fields = objectType.GetFields();
                    foreach (FieldInfo field in fields)
                    {
                        object val = field.GetValue(reflectedObject);
                        // Array-valued fields get no element named after the field. The array's
                        // type-derived element takes its place, so two array fields of the same
                        // element type produce sibling elements with the same name.
                        if ((val != null) && (val.GetType().IsArray))
                        {
                            ReflectToXml(val, writer, collectionSuffix, includeNullValues);
                        }
                        else
                        {
                            if (val == null)
                            {
                                if (!includeNullValues)
                                {
                                    continue;
                                }
                                val = _NULL;
                            }
                            // Value types, including enums and structs, and strings are leaves
                            // written through ToString, so a struct's own fields are not expanded.
                            // Anything else is wrapped in an element named for the field and
                            // recursed into.
                            if (val.GetType().IsValueType || (val.GetType() == "".GetType()))
                            {
                                writer.WriteElementString(field.Name, val.ToString());
                            }
                            else
                            {
                                writer.WriteStartElement(field.Name);
                                ReflectToXml(val, writer, collectionSuffix, includeNullValues);
                                writer.WriteEndElement();
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("ReflectToXml", ex);
            }
        }
    }

    /// <summary>
    /// Wrapper class to handle all networking diagnostics
    /// </summary>
    public class NetDiagnostics : IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Saved scans are named as a tick count plus this extension, and GetMaxFileNameValue
        /// strips the extension to recover the number.
        /// </summary>
        private const string exportDataFileExtension = ".xml";
        /// <summary>
        /// Static, so every instance shares one discovery engine. Disposing any started instance
        /// releases it for all of them.
        /// </summary>
        private static Discovery _discovery = null;
        /// <summary>
        /// Per-instance flag, so only an instance that itself called a Start overload will dispose
        /// the shared discovery.
        /// </summary>
        private bool _isStarted = false;

        /// <summary>
        /// Last result can be used to export detail via add-in layers.
        /// </summary>
        public Result LastResult = new Result();

        /// <summary>
        /// Creates the shared discovery instance
        /// </summary>
        public NetDiagnostics(bool autoStart)
        {
            // One Discovery instance is shared by every NetDiagnostics. With autoStart, discovery
            // starts on the working network.
            if (_discovery == null)
            {
                _discovery = new Discovery();
            }
            if (autoStart)
            {
                Start();
            }
        }

        /// <summary>
        /// The finalizer runs the same Dispose, so a started instance that is never disposed
        /// explicitly releases the shared discovery when it is collected.
        /// </summary>
        ~NetDiagnostics()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Both Start() and Start(adapterName) set _isStarted. Before any start, Dispose does
            // not touch the discovery instance. Once disposed, the shared instance is dropped, so
            // a second Dispose or the finalizer does not dispose it again and a later instance
            // creates a new one.
            if ((_discovery != null) && (_isStarted))
            {
                _discovery.Dispose();
                _discovery = null;
                _isStarted = false;
            }
        }

        /// <summary>
        /// Starts discovery with no adapter on a new foreground MTA thread and returns at once.
        /// _isStarted is set without waiting for discovery to come up, and a foreground thread
        /// keeps the process alive until it finishes.
        /// </summary>
        public void Start()
        {
            Thread thread = new Thread(_discovery.StartDiscoveryNoNetwork);
            // The apartment state has to be set before Start, because SetApartmentState throws
            // once the thread is running.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();

            _isStarted = true;
        }

        /// <summary>
        /// Start discovery on a specific network adapter
        /// </summary>
        public void Start(String adapterName)
        {
            // Uses the parameterised thread form: adapterName is handed to StartDiscovery as its
            // object argument when the thread starts.
            Thread thread = new Thread(_discovery.StartDiscovery);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start(adapterName);

            _isStarted = true;
        }

        /// <summary>
        /// Reports only whether this instance called a Start overload, not whether discovery is
        /// still running. Stop does not clear it.
        /// </summary>
        public bool IsStarted
        {
            get { return _isStarted; }
        }

        /// <summary>
        /// Stop discovery
        /// </summary>
        public void Stop()
        {
            // Runs synchronously on the caller's thread, unlike the Start overloads and Restart.
            // It leaves _isStarted set, so a later Dispose still releases the shared discovery.
            _discovery.StopDiscovery();
        }

        /// <summary>
        /// Restarts discovery on a new MTA thread with adapterName as the argument. It does not
        /// touch _isStarted, so on an instance that never called Start, Dispose still does nothing.
        /// </summary>
        public void Restart(String adapterName)
        {
            Thread thread = new Thread(_discovery.RestartDiscovery);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start(adapterName);
        }

        /// <summary>
        /// Builds one Network for each local adapter whose status is active or internet gateway,
        /// copying its mask and address. The list is also stored on LastResult so that a later save
        /// includes it.
        /// </summary>
        public List<Network> GetNetworkList()
        {
            List<Network> networkList = new List<Network>();
            foreach (Adapter adptr in _discovery.GetDiscoLib().getLocalAdapters())
            {
                if ((adptr.status == AdapterStatus.ADAPTER_STATUS_ACTIVE) || (adptr.status == AdapterStatus.ADAPTER_STATUS_IS_INTERNET_GATEWAY))
                {
                    Network netw = new Network(adptr.name);
                    netw.SubnetMask = adptr.subnetMask;
                    netw.IPAddress = adptr.ipAddress;
                    // Display names that parse as a GUID are replaced with a resource string keyed
                    // on the adapter type. For example, type WIRELESS looks up "NetworkWIRELESS",
                    // and a wireless adapter with a non-empty SSID gets the SSID appended after a
                    // space.
                    if (IsGuid(netw.DisplayName))
                    {
                        String netwName = ResourceExtension.GetResource("Network" + adptr.type.ToString());
                        if ((adptr.type == AdapterType.WIRELESS) && (adptr.wireless != null) && (!String.IsNullOrEmpty(adptr.wireless.ssid)))
                        {
                            netwName = netwName + " " + adptr.wireless.ssid;
                        }
                        // A label that already exists gets the list count plus one appended.
                        // Example: if two networks are already listed and one of them is named
                        // "Wireless", a new "Wireless" becomes "Wireless 3", which is the 1-based
                        // position the new entry takes.
                        Boolean foundName = false;
                        foreach (Network netwChk in networkList)
                        {
                            if (netwChk.DisplayName.Equals(netwName))
                            {
                                foundName = true;
                            }
                        }
                        if (foundName)
                        {
                            netwName = netwName + " " + (networkList.Count + 1).ToString(CultureInfo.CurrentCulture);
                        }
                        netw.DisplayName = netwName;
                    }
                    networkList.Add(netw);
                }
            }
            LastResult.NetworkList = networkList;
            return networkList;
        }

        /// <summary>
        /// Counts every discovered device, with no filter by network.
        /// </summary>
        public Int32 GetNetworkDeviceCount()
        {
            return _discovery.GetDiscoLib().getNetworkDevices().Count();
        }

        /// <summary>
        /// Builds the device XML only when Info logging is enabled, so the reflection work is
        /// skipped otherwise.
        /// </summary>
        public void LogGetDeviceList()
        {
            if (logger.IsInfoEnabled)
            {
                String info = GetDeviceListXml(true);
                logger.Info(info);
            }
        }

        /// <summary>
        /// Returns an empty string when discovery has no devices. Otherwise it returns the fragment
        /// from ReflectToXml wrapped in a DeviceList element.
        /// </summary>
        public String GetDeviceListXml(bool includeNullValues)
        {
            String retVal = "";
            ManagedDisco.Device[] deviceList = _discovery.GetDiscoLib().getNetworkDevices();
            if (deviceList.Length > 0)
            {
                retVal = ReflectExtension.ReflectToXml(deviceList, "DeviceList", "List", includeNullValues);
            }
            return retVal;
        }

        /// <summary>
        /// Order matters here: BuildNotificationList reads LastResult.DeviceList, which
        /// BuildDeviceList has just set. Both results are cached for the two getter methods.
        /// </summary>
        public void BuildScanResults(Network selectedNetwork, long maxDateTimeTicks)
        {
            _deviceList = BuildDeviceList(selectedNetwork);
            _notificationList = BuildNotificationList(selectedNetwork, maxDateTimeTicks);
        }

        /// <summary>
        /// List of devices available from the last run
        /// </summary>
        private List<Device> _deviceList;
        /// <summary>
        /// Returns the list cached by the last BuildScanResults, or null before the first one.
        /// </summary>
        public List<Device> GetDeviceList(Network selectedNetwork)
        {
            return _deviceList;
        }

        ///<summary>
        /// Passed a network or null (all active networks)
        /// Sorts by device type, and devices which are pingable.  These are then put up in the Device window.
        /// If selectedNetwork is null, then all active devices which respond to ping anywhere will be shown.
        /// </summary>
        /// <param name="selectedNetwork"></param>
        /// <returns></returns>
        private List<Device> BuildDeviceList(Network selectedNetwork)
        {
            List<Device> deviceList = new List<Device>();

            ManagedDisco.Device[] networkDevices;
            IPAddress ipAddress = null;
            IPAddress subnetMask = null;

            // With a network, every discovered device is a candidate, and the network's address
            // and mask are parsed for the subnet test. IPAddress.Parse throws on a null or
            // malformed string, and that exception leaves this method. Without a network, only the
            // local device is considered.
            if (selectedNetwork != null)
            {
                ipAddress = IPAddress.Parse(selectedNetwork.IPAddress);
                subnetMask = IPAddress.Parse(selectedNetwork.SubnetMask);
                networkDevices = _discovery.GetDiscoLib().getNetworkDevices();
            }
            else
            {
                networkDevices = new ManagedDisco.Device[1];
                networkDevices[0] = _discovery.GetDiscoLib().getLocalDevice();
            }

            // An empty result is logged, and the DeviceType.xml step below still runs on the empty
            // list.
            if (networkDevices.Length < 1)
            {
                logger.Error("GetDeviceList did not return local device");
            }
            else
            {
                ///
                /// Parse all devices from discovery in to a local device list
                /// This local list is compared to active devices if no network is specified
                /// and only devices on the specified network are included
                /// 
                foreach (ManagedDisco.Device device in networkDevices)
                {
                    // Keeps only devices found through the adapter whose name matches the
                    // network's Name. With no network, every candidate passes this test.
                    if ((selectedNetwork == null) || (device.discoveryAdapter.Equals(selectedNetwork.Name)))
                    {
                        String sameSubnetIPAddress = "";

                        // The subnet lookup runs only when both values were parsed. It yields the
                        // device's address on that subnet, or stays empty.
                        if ((ipAddress != null) && (subnetMask != null))
                        {
                            sameSubnetIPAddress = device.adapterList.IsInSameSubnetIPAddress(ipAddress, subnetMask);
                        }
                        // A device is kept if it is the internet entry, has an address in the
                        // subnet, or is the only candidate. Example: with no network, the lone
                        // local device passes through the length-one case even though its subnet
                        // address is empty.
                        if ((device.type == DeviceType.INTERNET) || (!String.IsNullOrEmpty(sameSubnetIPAddress) || (networkDevices.Length == 1)))
                        {
                            try
                            {
                                String selectedNetworkIPAddress = null;
                                if (selectedNetwork != null)
                                {
                                    selectedNetworkIPAddress = selectedNetwork.IPAddress;
                                }
                                // If the Device constructor throws, the error is logged and only
                                // that device is skipped.
                                Device dl = new Device(device, sameSubnetIPAddress, selectedNetworkIPAddress);
                                deviceList.Add(dl);
                            }
                            catch (Exception ex)
                            {
                                logger.ErrorException("new Device", ex);
                            }

                        }
                    }
                }
            }

            ///
            /// Parse all the device data from the xml configuration file
            /// 
            /// Only device list within the selected network will be used, or all devices if no network is specified.
            /// 
            String deviceTypeFile = ReflectExtension.GetExecutingAssemblyPath() + "\\" + "DeviceType.xml";
            // Load throws if the file is missing or malformed, and nothing here catches it. The
            // exception leaves BuildScanResults before the notification list is built.
            XDocument doc = XDocument.Load(deviceTypeFile);
            // The query is lazy, and the select's assignment sets TypePriority on each matched
            // device as a side effect when the query runs. A device whose Type matches no
            // DeviceType element keeps its prior priority. Casting a missing Priority attribute to
            // int throws.
            var q = from dl in deviceList
                    join t in doc.Descendants("DeviceType") on dl.Type equals (string)t.Attribute("Name")
                    select dl.TypePriority = (int)t.Attribute("Priority");
            // ToList runs the query above, and its result is discarded: only the assignments
            // matter.
            q.ToList();

            //
            // Remove duplicates from the Device list on the Device MAC address
            // There can be more than one networking card
            // A device without an identifier is a group of its own.
            var uniqueDevices = from dl in deviceList
                                group dl by (object)dl.UniqueIdentifier ?? dl into grp
                                select grp.OrderByDescending(g => g.TypePriority).First();

            // ToList runs the grouping. In each group the entry with the highest TypePriority
            // survives, and a tie keeps the earliest in list order because OrderByDescending is
            // stable. Example: two entries sharing an identifier with priorities 3 and 7 reduce to
            // the one with 7.
            deviceList = uniqueDevices.ToList();

            // LastResult now holds the network and devices that BuildNotificationList and
            // SaveResult read.
            LastResult.SelectedNetwork = selectedNetwork;
            LastResult.DeviceList = deviceList;
            return deviceList;
        }

        /// <summary>
        /// Adds one Error notification when no device has the Type "INTERNET". Each notification
        /// check follows this shape: query the device list, append to the shared list, and log any
        /// exception so that one failing check does not stop the others.
        /// </summary>
        private void GetNotificationInternetOffline(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                var q = from cdl in currentDeviceList
                        where cdl.Type.Equals("INTERNET")
                        select cdl;
                if (q.Count() == 0)
                {
                    string name = ResourceExtension.GetResource("NotificationNoInternet");
                    string description = ResourceExtension.GetResource("NotificationNoInternetResolution");
                    notificationList.Add(new Notification(name, description, Notification.Level.Error, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationInternetOffline", ex);
            }
        }
        /// <summary>
        /// Adds one Warning when no device has any of the four router-like Type strings. The match
        /// is exact and case-sensitive.
        /// </summary>
        private void GetNotificationNoRouter(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                var q = from cdl in currentDeviceList
                        where (cdl.Type.Equals("ACCESSPOINTWIRELESS")
                            || cdl.Type.Equals("ROUTER")
                            || cdl.Type.Equals("GATEWAY")
                            || cdl.Type.Equals("GATEWAYWIRELESS"))
                        select cdl;
                if (q.Count() == 0)
                {
                    string name = ResourceExtension.GetResource("NotificationNoRouter");
                    string description = ResourceExtension.GetResource("NotificationNoRouterResolution");
                    notificationList.Add(new Notification(name, description, Notification.Level.Warning, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationNoRouter", ex);
            }
        }
        /// <summary>
        /// Adds a single Warning when at least one device reports a self-assigned adapter address,
        /// however many devices do.
        /// </summary>
        private void GetNotificationSelfAssignedIP(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                var q = from cdl in currentDeviceList
                        where cdl.AdapterIPAddressSelfAssigned
                        select cdl;
                if (q.Count() > 0)
                {
                    string name = ResourceExtension.GetResource("NotificationSelfAssignedIP");
                    string description = ResourceExtension.GetResource("NotificationSelfAssignedIPResolution");
                    notificationList.Add(new Notification(name, description, Notification.Level.Warning, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationSelfAssignedIP", ex);
            }
        }
        /// <summary>
        /// Joins the names of devices with a non-empty AntiVirus value into a comma-separated list
        /// and formats it into the resolution text as {0}. Example: devices named A and B give "A,
        /// B".
        /// </summary>
        private void GetNotificationAntiVirus(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                var q = from cdl in currentDeviceList
                        where !String.IsNullOrEmpty(cdl.AntiVirus)
                        select cdl;
                if (q.Count() > 0)
                {
                    String device = "";
                    foreach (Device antiVirusDevice in q)
                    {
                        if (device.Length > 0)
                        {
                            device += ", ";
                        }
                        device += antiVirusDevice.Name;
                    }
                    String name = ResourceExtension.GetResource("NotificationAntiVirus");
                    String description = String.Format(ResourceExtension.GetResource("NotificationAntiVirusResolution"), device);
                    notificationList.Add(new Notification(name, description, Notification.Level.Info, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationAntiVirus", ex);
            }
        }
        /// <summary>
        /// Adds one Warning for each previous device whose identifier is non-empty and not found
        /// among the current devices' identifiers. The internet entry and the local machine are
        /// skipped. The inner query is evaluated again for each previous device, and a null
        /// previous list throws inside the query and is logged.
        /// </summary>
        private void GetNotificationMissingDevice(List<Device> currentDeviceList, List<Device> previousDeviceList, List<Notification> notificationList)
        {
            try
            {
                ///
                /// Only show the offline notification if there was a previous list created
                /// 
                var q = from pdl in previousDeviceList
                        where !((from cdl in currentDeviceList
                                 where !String.IsNullOrEmpty(cdl.UniqueIdentifier)
                                 select cdl.UniqueIdentifier).Contains(pdl.UniqueIdentifier))
                                && !String.IsNullOrEmpty(pdl.UniqueIdentifier)
                                && !pdl.Type.Equals("INTERNET")
                                && !pdl.IsLocal
                        select pdl;
                if (q.Count() > 0)
                {
                    string offline = ResourceExtension.GetResource("NotificationOffline");
                    string resolution = ResourceExtension.GetResource("NotificationOfflineResolution");
                    foreach (Device d in q)
                    {
                        // The title is the device name followed by the offline text. The
                        // resolution format receives the name as {0} and the adapter address as
                        // {1}.
                        notificationList.Add(new Notification(d.Name + " " + offline, string.Format(resolution, d.Name, d.AdapterIPAddress), Notification.Level.Warning, ""));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationMissingDevice", ex);
            }
        }
        /// <summary>
        /// Lists wired devices whose bandwidth is above zero and below the SlowNetworkThreshold
        /// setting. The threshold falls back to 10000000 when the setting is missing or not an
        /// integer. Example: with that default, a device at 1000000 is listed and one at 100000000
        /// is not.
        /// </summary>
        private void GetNotificationSlowNetwork(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                int slowNetworkThreshold;
                if (!int.TryParse(ConfigurationManager.AppSettings.Get("SlowNetworkThreshold"), out slowNetworkThreshold))
                {
                    slowNetworkThreshold = 10000000;
                }

                var q = from cdl in currentDeviceList
                        where cdl.ConnectionType != null
                        && cdl.ConnectionType == "WIRED"
                        && cdl.AdapterBandwidth > 0 && cdl.AdapterBandwidth < slowNetworkThreshold
                        select cdl;
                if (q.Count() > 0)
                {
                    String device = "";
                    foreach (Device slowDevice in q)
                    {
                        if (device.Length > 0)
                        {
                            device += ", ";
                        }
                        device += slowDevice.Name;
                    }
                    string name = ResourceExtension.GetResource("NotificationSlowNetwork");
                    string description = String.Format(ResourceExtension.GetResource("NotificationSlowNetworkResolution"), device);
                    notificationList.Add(new Notification(name, description, Notification.Level.Info, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationSlowNetwork", ex);
            }
        }
        /// <summary>
        /// Adds a single unnamed Warning when any wireless device has a strength above zero and
        /// below WirelessSignalThreshold, which defaults to 20. Example: strengths 15 and 0 give a
        /// warning from the 15 only, since zero is excluded.
        /// </summary>
        private void GetNotificationWirelessSignal(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                int wirelessSignalThreshold;
                if (!int.TryParse(ConfigurationManager.AppSettings.Get("WirelessSignalThreshold"), out wirelessSignalThreshold))
                {
                    wirelessSignalThreshold = 20;
                }

                var q = from cdl in currentDeviceList
                        where cdl.ConnectionType != null
                        && cdl.ConnectionType == "WIRELESS"
                        && cdl.WirelessStrength > 0 && cdl.WirelessStrength < wirelessSignalThreshold
                        select cdl;
                if (q.Count() > 0)
                {
                    string name = ResourceExtension.GetResource("NotificationWirelessSignal");
                    string description = ResourceExtension.GetResource("NotificationWirelessSignalResolution");
                    notificationList.Add(new Notification(name, description, Notification.Level.Warning, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationWirelessSignal", ex);
            }
        }

        /// <summary>
        /// WirelessRadioOldTypes is split on commas and each entry is matched exactly against
        /// WirelessRadioType, with no trimming. A missing setting makes Split throw, which is
        /// logged and adds nothing.
        /// </summary>
        private void GetNotificationWirelessRadioType(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                String wirelessRadioOldTypes = ConfigurationManager.AppSettings.Get("WirelessRadioOldTypes");
                List<String> wirelessRadioOldTypeList = wirelessRadioOldTypes.Split(',').ToList();

                var q = from cdl in currentDeviceList
                        where cdl.ConnectionType != null
                        && cdl.ConnectionType == "WIRELESS"
                        && (!String.IsNullOrEmpty(cdl.WirelessRadioType)
                        && wirelessRadioOldTypeList.Contains(cdl.WirelessRadioType))
                        select cdl;
                if (q.Count() > 0)
                {
                    String device = "";
                    foreach (Device oldRadioDevice in q)
                    {
                        if (device.Length > 0)
                        {
                            device += ", ";
                        }
                        device += oldRadioDevice.Name;
                    }
                    string name = ResourceExtension.GetResource("NotificationWIFIOld");
                    string description = String.Format(ResourceExtension.GetResource("NotificationWIFIOldResolution"), device);
                    notificationList.Add(new Notification(name, description, Notification.Level.Info, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationWirelessRadioType", ex);
            }
        }

        /// <summary>
        /// bool.Parse throws on a missing or non-boolean setting, and the catch logs it. The
        /// notification therefore appears only when the setting reads true, in any letter case.
        /// </summary>
        private void GetNotificationWirelessSingleBand(List<Device> currentDeviceList, List<Notification> notificationList)
        {
            try
            {
                bool showWirelessSingleBand = bool.Parse(ConfigurationManager.AppSettings.Get("ShowWirelessSingleBandNotification"));

                if (showWirelessSingleBand)
                {
                    // wireless control does not currently have any method of finding this information
                    // the wireless - single band notification is therefore displayed whenever enabled
                    // to change this change ShowWirelessSingleBandNotification value to false in the app config file

                    string device = "";
                    string name = ResourceExtension.GetResource("NotificationWIFISingleBand");
                    // The resolution text is formatted with an empty device string, so any {0}
                    // placeholder in it comes out empty.
                    string description = String.Format(ResourceExtension.GetResource("NotificationWIFISingleBandResolution"), device);
                    notificationList.Add(new Notification(name, description, Notification.Level.Info, ""));
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationWirelessSingleBand", ex);
            }
        }

        /// <summary>
        /// Stores last list created for pulling out later if there is an error
        /// </summary>
        private List<Notification> _notificationList;
        /// <summary>
        /// Returns the list cached by the last BuildScanResults, or null before the first one.
        /// </summary>
        public List<Notification> GetNotificationList(Network selectedNetwork, long maxDateTimeTicks)
        {
            return _notificationList;
        }
        /// <summary>
        /// Builds notifications in a fixed order, which becomes the order of the returned list: no
        /// network, internet, missing devices, signal, speed, antivirus, router, self-assigned
        /// address, radio type, then single band. It reads LastResult.DeviceList, so
        /// BuildDeviceList must run first. If an exception occurs, whatever was already added is
        /// still stored on LastResult and returned.
        /// </summary>
        private List<Notification> BuildNotificationList(Network selectedNetwork, long maxDateTimeTicks)
        {
            List<Notification> notificationList = new List<Notification>();
            try
            {
                String ipAddress = null;
                if (selectedNetwork != null)
                {
                    ipAddress = selectedNetwork.IPAddress;
                }
                List<Device> currentDeviceList = LastResult.DeviceList;
                List<Device> previousDeviceList = null;

                ///
                /// Add error notification if network is not reachable
                /// 
                if (String.IsNullOrEmpty(ipAddress))
                {
                    string name = ResourceExtension.GetResource("NotificationNoNetwork");
                    string description = ResourceExtension.GetResource("NotificationNoNetworkResolution");
                    notificationList.Add(new Notification(name, description, Notification.Level.Error, ""));
                }
                ///
                /// Create notifications from the current device list
                /// 
                if (currentDeviceList == null)
                {
                    logger.Error("currentDeviceList is null");
                }
                else
                {
                    GetNotificationInternetOffline(currentDeviceList, notificationList);

                    ///
                    /// Check if there were previous devices reachable on this network
                    /// 
                    Result previousResult = LoadResultLast(selectedNetwork, maxDateTimeTicks);
                    // The missing-device check needs an earlier scan of the same network saved
                    // before maxDateTimeTicks. When none is found, only that check is skipped.
                    if(previousResult == null)
                    {
                        logger.Warn("No previous scan result");
                    }
                    else
                    {
                        previousDeviceList = previousResult.DeviceList;
                        GetNotificationMissingDevice(currentDeviceList, previousDeviceList, notificationList);
                    }

                    ///
                    /// Add warning notification of Wireless Signal
                    /// 
                    GetNotificationWirelessSignal(currentDeviceList, notificationList);
                    ///
                    /// Add info notification of Slow Network
                    /// 
                    GetNotificationSlowNetwork(currentDeviceList, notificationList);

                    ///
                    /// Add an info notification for the correct device for an antivirus
                    /// 
                    GetNotificationAntiVirus(currentDeviceList, notificationList);
                    ///
                    /// Add a warning notification for no router
                    /// 
                    GetNotificationNoRouter(currentDeviceList, notificationList);
                    ///
                    /// Add a warning notification for self assigned ip
                    ///
                    GetNotificationSelfAssignedIP(currentDeviceList, notificationList);
                    ///
                    /// Add info notification of Older Wireless Radio Type
                    /// 
                    GetNotificationWirelessRadioType(currentDeviceList, notificationList);
                    ///
                    /// Add info notification of Single Band
                    /// 
                    GetNotificationWirelessSingleBand(currentDeviceList, notificationList);
                }

            }
            catch (Exception ex)
            {
                logger.ErrorException("GetNotificationList", ex);
            }
            LastResult.NotificationList = notificationList;
            return notificationList;
        }

        /// <summary>
        /// Returns whether value parses as a Guid, using the constructor's exception to mean false.
        /// A null value also gives false, because the constructor throws on null.
        /// </summary>
        private bool IsGuid(string value)
        {
            bool retVal = true;
            try
            {
                new Guid(value);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Save the result into a file within the isolated store
        /// </summary>
        public String SaveResult()
        {
            // The file name is the current local time in ticks, which keeps names numeric so that
            // GetMaxFileNameValue can order them. The name is returned so callers can pass it to
            // LoadResult or use it as a later maxDateTimeTicks.
            String fileName = DateTime.Now.Ticks.ToString() + exportDataFileExtension;
            SaveResult(fileName);
            return fileName;
        }
        private void SaveResult(string fileName)
        {
            // GetUserStoreForAssembly scopes the store to the current user and this assembly, so
            // only the same user and assembly find these scans.
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                // CreateNew throws if a file with that name already exists, for example after two
                // saves in the same tick, and nothing here catches it.
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName,
                    FileMode.CreateNew,
                    file))
                {
                    XmlSerializer serializer =
                        new XmlSerializer(typeof(Result));
                    // ResultId is set on the live result as well as on the saved one.
                    LastResult.ResultId = DateTime.Now.ToString("yyyyMMddHHmmss");
                    serializer.Serialize(fileStream, LastResult);
                }
            }
        }

        /// <summary>
        /// Returns the largest numeric file name strictly below maxDateTimeTicks, or 0 if there is
        /// none. Names that do not parse as a number are ignored. Example: with files 100.xml,
        /// 250.xml and 400.xml and a limit of 400 it returns 250, and calling it again with 250
        /// returns 100, which is how LoadResultLast steps back through older scans.
        /// </summary>
        private Int64 GetMaxFileNameValue(IsolatedStorageFile storage, Int64 maxDateTimeTicks)
        {
            Int64 retVal = 0;
            foreach (String storeFileName in storage.GetFileNames("*.xml"))
            {
                Int64 fileValue = 0;
                if (Int64.TryParse(storeFileName.Replace(exportDataFileExtension, ""), out fileValue)
                    && fileValue >= retVal
                    && fileValue < maxDateTimeTicks)
                {
                    retVal = fileValue;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Searches saved scans from newest to oldest below maxDateTimeTicks for one whose network
        /// has the same Name and an address in the same subnet as selectedNetwork. It returns null
        /// for a null network, when nothing matches, or after a logged storage error.
        /// </summary>
        public Result LoadResultLast(Network selectedNetwork, Int64 maxDateTimeTicks)
        {
            Result retVal = null;
            try
            {
                if (selectedNetwork != null)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                    {
                        Int64 storeFileName = GetMaxFileNameValue(storage, maxDateTimeTicks);

                        // The loop ends on a match or when 0 comes back. Each rejection searches
                        // strictly below the rejected name, so every pass moves to an older file.
                        while ((storeFileName > 0) && (retVal == null))
                        {
                            String fileName = storeFileName.ToString() + exportDataFileExtension;
                            // This call sits outside the inner try, so a file that fails to open
                            // or deserialize ends the whole search through the outer catch, which
                            // returns null.
                            retVal = LoadResult(fileName, storage);
                            try
                            {
                                ///
                                /// Only load the last previous network
                                /// 
                                if ((retVal.SelectedNetwork == null)
                                    || !retVal.SelectedNetwork.Name.Equals(selectedNetwork.Name)
                                    || !retVal.SelectedNetwork.IPAddress.IsInSameSubnet(selectedNetwork.IPAddress, selectedNetwork.SubnetMask))
                                {
                                    retVal = null;
                                    storeFileName = GetMaxFileNameValue(storage, storeFileName);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.ErrorException("FilterLastResultByNetwork", ex);
                                // A scan that cannot be compared is rejected like one that does
                                // not match.
                                retVal = null;
                                storeFileName = GetMaxFileNameValue(storage, storeFileName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("LoadResultLast", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Loads one saved scan by file name from the user's store. Errors from opening or
        /// deserializing reach the caller.
        /// </summary>
        public Result LoadResult(string fileName)
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                return LoadResult(fileName, file);
            }
        }
        private Result LoadResult(string fileName, IsolatedStorageFile file)
        {
            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName,
                   FileMode.Open,
                   file))
            {
                XmlSerializer serializer =
                    new XmlSerializer(LastResult.GetType());
                return (Result)serializer.Deserialize(fileStream);
            }
        }

        /// <summary>
        /// Returns the raw XML text of the newest saved scan, whatever its network, or null when
        /// the store holds none. Unlike GetMaxFileNameValue it uses Int64.Parse, so an .xml file
        /// with a non-numeric name throws to the caller.
        /// </summary>
        public static String LoadResultLastXml()
        {
            String retVal;
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                Int64 storeFileName = 0;
                foreach (String _storeFileName in storage.GetFileNames("*.xml"))
                {
                    Int64 fileNameValue = Int64.Parse(_storeFileName.Replace(exportDataFileExtension, ""));
                    if (fileNameValue >= storeFileName)
                    {
                        storeFileName = fileNameValue;
                    }
                }
                if (storeFileName > 0)
                {
                    string fileName = storeFileName.ToString() + exportDataFileExtension;
                    retVal = LoadResultXml(fileName, storage);
                }
                else
                {
                    retVal = null;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a saved scan's file text unparsed, for example for export. Opening errors reach
        /// the caller.
        /// </summary>
        public static String LoadResultXml(string fileName)
        {
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                return LoadResultXml(fileName, file);
            }
        }
        private static String LoadResultXml(string fileName, IsolatedStorageFile file)
        {
            String retVal;
            using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(fileName,
                   FileMode.Open,
                   file))
            {
                // StreamReader detects the encoding from a byte order mark and otherwise reads
                // UTF-8, which matches what XmlSerializer writes to a stream.
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    retVal = reader.ReadToEnd();
                }
            }
            return retVal;
        }

    }


    /// <summary>
    /// Notification class 
    /// </summary>
    [Serializable]
    public class Notification
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Neither constructor sets this property, so it stays null unless assigned directly or
        /// loaded from a saved scan.
        /// </summary>
        public string NotificationGraphic { get; set; }
        public string ConnectionGraphic { get; set; }
        public Level SeverityLevel { get; set; }
        /// <summary>
        /// Declared in the order Error, Warning, Info, so their underlying values are 0, 1 and 2.
        /// </summary>
        public enum Level { Error, Warning, Info };

        public Notification(String notificationName, String description, Level severityLevel, String connectionGraphic)
        {
            this.Name = notificationName;
            this.Description = description;
            this.SeverityLevel = severityLevel;
            this.ConnectionGraphic = connectionGraphic;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild notifications when a saved
        /// Result is loaded.
        /// </summary>
        public Notification()
        {
        }

        private String GetResource(String name)
        {
            String retVal = null;

            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                System.Resources.ResourceManager resmgr = new System.Resources.ResourceManager("MyNetView.Properties.Resources", entryAssembly);
                retVal = resmgr.GetString(name, System.Threading.Thread.CurrentThread.CurrentCulture);
            }
            catch
            {
                retVal = name;
            }

            return retVal;
        }
    }

    /// <summary>
    /// Snapshot of one scan, written by SaveResult and read by LoadResult through XmlSerializer.
    /// Its public field names become XML element names, so renaming one stops older files from
    /// filling that field.
    /// </summary>
    [Serializable]
    public class Result
    {
        /// <summary>
        /// SaveResult sets this in yyyyMMddHHmmss form from local time. It is separate from the
        /// tick-based file name.
        /// </summary>
        public String ResultId;
        public Network SelectedNetwork;
        public List<Network> NetworkList;
        public List<Device> DeviceList;
        public List<Notification> NotificationList;
    }
}
