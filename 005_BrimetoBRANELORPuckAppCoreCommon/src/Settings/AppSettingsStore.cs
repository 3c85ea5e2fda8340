using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.Logging;
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Holds the settings as an in-memory XML tree, loaded from the store file on construction and
    /// written back only when SaveCache is called.
    /// </summary>
    public class AppSettingsStore
    {
        public string Version
        {
            get
            {
                // Throws if the root lacks a Version attribute; SetSettings always writes one, so
                // this holds after construction.
                return RootElement.Attribute(nameof(Version)).Value;
            }
        }

        private string StoreFilePath
        {
            get;
            set;
        }

        private XElement RootElement
        {
            get;
            set;
        }

        public AppSettingsStore(string storeFilePath)
        {
            StoreFilePath = storeFilePath;
            RootElement = LoadStoreFile();
            // Round-trips the loaded file through AppSettings so RootElement is rebuilt in the
            // current layout; values that fail to parse fall back to AppSettings defaults.
            SetSettings(GetSettings());
        }

        public AppSettings GetSettings()
        {
            AppSettings appSettings = new AppSettings();

            try
            {
                var root = RootElement;

                // Any other root name yields default settings rather than an error.
                if (root == null || string.Compare(nameof(AppSettings), root.Name.LocalName, true) != 0)
                {
                    return appSettings;
                }

                var firstRunElement = root.Element(nameof(AppSettings.FirstRun));

                if (firstRunElement != null)
                {
                    // Throws FormatException on anything but true/false (case-insensitive), which
                    // the catch below logs, keeping only what was read before it.
                    appSettings.FirstRun = bool.Parse(firstRunElement.Value);
                }

                var recentConnectionsElement = root.Element(nameof(AppSettings.RecentConnections));

                if (recentConnectionsElement != null)
                {
                    appSettings.RecentConnections = GetRecentConnections(recentConnectionsElement);
                }

                var knownBluetoothDevicesElement = root.Element(nameof(AppSettings.KnownBluetoothDevices));

                if (knownBluetoothDevicesElement != null)
                {
                    appSettings.KnownBluetoothDevices = GetKnownBluetoothDevices(knownBluetoothDevicesElement);
                }
            }
            catch (Exception e)
            {
                // Parse failures are logged and swallowed, so callers always get an AppSettings,
                // possibly only partly filled.
                Log.Instance<AppSettingsStore>(this).Error(e.Message, e);
            }

            return appSettings;
        }

        public void SetSettings(AppSettings appSettings)
        {
            var firstRunElement = new XElement(nameof(AppSettings.FirstRun), appSettings.FirstRun ? bool.TrueString : bool.FalseString );
            var recentConnectionsElement = CreateRecentConnectionsElement(appSettings.RecentConnections);

            // CreateRecentConnectionsElement never returns null in the shown code, so RootElement
            // is always replaced here.
            if (recentConnectionsElement == null)
            {
                return;
            }

            var knownBluetoothDevicesElement = CreateKnownBluetoothDevicesElement(appSettings.KnownBluetoothDevices);

            var rootElement = new XElement("AppSettings",
                                           firstRunElement,
                                           recentConnectionsElement,
                                           knownBluetoothDevicesElement);

            // This is the value Version reports.
            rootElement.SetAttributeValue("Version", "1.0.0.0");

            RootElement = rootElement;
        }

        public void SaveCache()
        {
            SaveStoreFile();
        }

        private List<ConnectionInfo> GetRecentConnections(XElement element)
        {
            var connections = new List<ConnectionInfo>();

            // A missing Name or ConnectionType attribute, an unknown type text or a malformed URI
            // throws, and GetSettings then drops the whole list.
            foreach (XElement recentDeviceElement in element.Elements("PositionSource"))
            {
                var name = recentDeviceElement.Attribute("Name").Value;
                var connectionTypeText = recentDeviceElement.Attribute("ConnectionType").Value;

                connections.Add(new ConnectionInfo(
                    (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionTypeText, true), 
                    name,
                    new Uri(recentDeviceElement.Value)));
            }

            return connections;
        }

        private Dictionary<string, string> GetKnownBluetoothDevices(XElement element)
        {
            var knownDevices = new Dictionary<string, string>();

            foreach (XElement deviceElement in element.Elements("Device"))
            {
                var id = deviceElement.Attribute("ID").Value;
                var name = deviceElement.Attribute("Name").Value;

                // A duplicate ID throws ArgumentException, which GetSettings logs, leaving the
                // device list at its default.
                knownDevices.Add(id, name);
            }

            return knownDevices;
        }

        private XElement CreateRecentConnectionsElement(List<ConnectionInfo> recentConnections)
        {
            // A null list still produces an empty element so the file keeps the same layout.
            if (recentConnections == null)
            {
                return new XElement("RecentConnections");
            }

            List<XElement> recentConnectionsElements = new List<XElement>(recentConnections.Count);
            XElement recentConnectionsElement = null;

            foreach (var rcInfo in recentConnections)
            {
                // The URI is stored as element text and read back with new Uri, so it must be
                // absolute to load again.
                recentConnectionsElement = new XElement("PositionSource", rcInfo.ConnectionUri);
                recentConnectionsElement.SetAttributeValue("Name", rcInfo.Name);
                // The enum is written by name, matching the case-insensitive Enum.Parse on load.
                recentConnectionsElement.SetAttributeValue("ConnectionType", rcInfo.ConnectionType);
                recentConnectionsElements.Add(recentConnectionsElement);
            }

            return new XElement("RecentConnections", recentConnectionsElements.ToArray());
        }

        private XElement CreateKnownBluetoothDevicesElement(Dictionary<string, string> knownBluetoothDevices)
        {
            if (knownBluetoothDevices == null)
            {
                return new XElement("KnownBluetoothDevices");
            }

            List<XElement> knownDeviceElements = new List<XElement>(knownBluetoothDevices.Count);
            XElement recentConnectionsElement = null;

            foreach (var knownDevice in knownBluetoothDevices)
            {
                recentConnectionsElement = new XElement("Device");
                recentConnectionsElement.SetAttributeValue("ID", knownDevice.Key);
                recentConnectionsElement.SetAttributeValue("Name", knownDevice.Value);
                knownDeviceElements.Add(recentConnectionsElement);
            }

            return new XElement("KnownBluetoothDevices", knownDeviceElements.ToArray());
        }

        private XElement LoadStoreFile()
        {
            // A missing file is replaced with defaults before loading, so first launch always has
            // a file to read.
            if (!File.Exists(StoreFilePath))
            {
                CreateStoreFile();
            }

            XElement rootElement = null;

            try
            {
                rootElement = XElement.Load(StoreFilePath);
            }
            catch (Exception)
            {
                // The unreadable file is kept beside the store, overwriting any earlier copy,
                // before defaults replace it.
                File.Copy(StoreFilePath, StoreFilePath + ".Invalid", true);
                CreateStoreFile();
                rootElement = XElement.Load(StoreFilePath);
            }

            return rootElement;
        }

        private void CreateStoreFile()
        {
            // Sets RootElement as a side effect; SaveStoreFile writes whatever RootElement holds.
            SetSettings(new AppSettings());
            SaveStoreFile();
        }

        private void SaveStoreFile()
        {
            // Deleting first means a crash mid-write leaves no file, which the next load treats as
            // a fresh install.
            if (File.Exists(StoreFilePath))
            {
                File.Delete(StoreFilePath);
            }

            var directory = Path.GetDirectoryName(StoreFilePath);

            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                // The directory may not exist on first launch.
                Directory.CreateDirectory(directory);
            }

            var path = StoreFilePath;
            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineOnAttributes = true
            };

            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                RootElement.Save(writer);
            }
        }
    }
}
