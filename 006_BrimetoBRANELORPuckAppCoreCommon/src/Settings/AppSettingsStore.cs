/*
 * Keeps the application settings as one XML element in memory and moves it to and from a file on
 * disk. The constructor loads the file through CheckDoc. If the file is missing, CheckDoc first
 * writes defaults; if it cannot be parsed, it backs the file up and rewrites defaults. The
 * constructor then runs the loaded element through GetSettings and SetSettings, so unknown content
 * is dropped and the version attribute is stamped. Callers read an AppSettings object with
 * GetSettings, replace the element with SetSettings and persist it only by calling SaveCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class AppSettingsStore
    {
        private string _storeFilePath;
        /// <summary>
        /// After construction this attribute is always present, because the constructor ends with
        /// SetSettings, which stamps "3.0.1".
        /// </summary>
        public string Version
        {
            get
            {
                return _settings.Attribute("version").Value;
            }
        }
        private string _pathToSettingsFile
        {
            get
            {
                return _storeFilePath;
            }
            set
            {
                _storeFilePath = value;
            }
        }

        private XElement _settings
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
            }
        }

        private XElement _document = null;

        /// <summary>
        /// The path must be set before CheckDoc, because CheckDoc reads it and may also write
        /// defaults to it. The final round trip changes only memory; nothing is saved until
        /// SaveCache.
        /// </summary>
        public AppSettingsStore(string storeFilePath)
        {
            _pathToSettingsFile = storeFilePath;

            _settings = CheckDoc();

            SetSettings(GetSettings());
        }

        /// <summary>
        /// Returns defaults when the root is not named appSettings (compared ignoring case). An
        /// exception is logged rather than thrown, so the object comes back with only the sections
        /// read before the failure; for example, a bad recentConnections entry also leaves
        /// knownBluetoothDevices unread.
        /// </summary>
        public AppSettings GetSettings()
        {
            AppSettings appSettings = new AppSettings();
            try
            {
                XElement xe = _settings;
                if (xe != null && string.Compare("appSettings", xe.Name.LocalName, true) == 0)
                {
                    var firstRun = xe.Element("firstRun");
                    if (firstRun != null)
                    {
                        // SetSettings writes "True" or "False", and bool.Parse ignores case, so
                        // the value survives a round trip; any other text throws into the catch
                        // below.
                        appSettings.FirstRun = bool.Parse(firstRun.Value);
                    }

                    var userSettingsName = xe.Element("userSettingsName");
                    if (userSettingsName != null)
                    {
                        appSettings.UserSettingsName = userSettingsName.Value;
                    }

                    var recentConnections = xe.Element("recentConnections");
                    if (recentConnections != null)
                    {
                        appSettings.RecentConnections = GetRecentConnections(recentConnections);
                    }

                    var knownBluetoothDevices = xe.Element("knownBluetoothDevices");
                    if (knownBluetoothDevices != null)
                    {
                        appSettings.KnownBluetoothDevices = GetBluetoothDevices(knownBluetoothDevices);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance(this).Error(e.Message, e);
            }
            return appSettings;
        }

        /// <summary>
        /// Rebuilds the whole element from scratch, so anything in the old element that is not one
        /// of these four sections is discarded.
        /// </summary>
        public void SetSettings(AppSettings appSettings)
        {
            XElement xEFirstRun = new XElement("firstRun", appSettings.FirstRun ? bool.TrueString : bool.FalseString);

            XElement xEUserSettingsName = new XElement("userSettingsName", appSettings.UserSettingsName);

            XElement xERecentConnections = CreateXElement(appSettings.RecentConnections);

            XElement xBtDevs = CreateXElement(appSettings.KnownBluetoothDevices);

            XElement newSettings = new XElement("appSettings", xEFirstRun, xEUserSettingsName, xERecentConnections, xBtDevs);

            newSettings.SetAttributeValue("version", "3.0.1");

            _settings = newSettings;
        }

        public void SaveCache()
        {
            SaveCacheInternal();
        }

        /// <summary>
        /// A missing name or type attribute, a type text that is not a ConnectionType member, or
        /// element text that is not an absolute URI throws, and the whole list is abandoned in
        /// GetSettings.
        /// </summary>
        private List<ConnectionInfo> GetRecentConnections(XElement xRecentConnList)
        {
            List<ConnectionInfo> recentConnections = new List<ConnectionInfo>();
            foreach (XElement xRecentConn in xRecentConnList.Elements("connection"))
            {
                string xName = xRecentConn.Attribute("name").Value;
                string xConnType = xRecentConn.Attribute("type").Value;
                // The type is parsed ignoring case, so it matches the enum name that
                // CreateXElement writes.
                recentConnections.Add(new ConnectionInfo((ConnectionType)Enum.Parse(typeof(ConnectionType), xConnType, true), xName, new Uri(xRecentConn.Value)) { });
            }
            return recentConnections;
        }
        /// <summary>
        /// The dictionary is keyed by the mac attribute and its value is the name. A repeated mac
        /// makes Add throw, which loses the whole section.
        /// </summary>
        private Dictionary<string, string> GetBluetoothDevices(XElement xBtConnlist)
        {
            Dictionary<string, string> btDevsDict = new Dictionary<string, string>();
            foreach (XElement xBtConn in xBtConnlist.Elements("bluetoothDevice"))
            {
                string Name = xBtConn.Attribute("mac").Value;
                string ConnectionString = xBtConn.Attribute("name").Value;
                btDevsDict.Add(Name, ConnectionString);
            }
            return btDevsDict;
        }

        /// <summary>
        /// Each connection becomes an element whose text is the URI, with name and type as
        /// attributes; this is the shape GetRecentConnections reads back.
        /// </summary>
        private XElement CreateXElement(List<ConnectionInfo> recentConnections)
        {
            // A null list is still written as an empty element, so the file always has every
            // section.
            if (recentConnections == null)
            {
                return new XElement("recentConnections");
            }
            var recentConnList = new List<XElement>(recentConnections.Count);
            XElement recentConnExml = null;

            foreach (var conn in recentConnections)
            {
                recentConnExml = new XElement("connection", conn.ConnectionUri);
                recentConnExml.SetAttributeValue("name", conn.Name);
                recentConnExml.SetAttributeValue("type", conn.ConnectionType);
                recentConnList.Add(recentConnExml);
            }

            return new XElement("recentConnections", recentConnList.ToArray());
        }

        /// <summary>
        /// A null dictionary still yields an empty section; each entry becomes an empty
        /// bluetoothDevice element carrying only mac and name attributes.
        /// </summary>
        private XElement CreateXElement(Dictionary<string, string> btDevices)
        {
            if (btDevices == null)
            {
                return new XElement("knownBluetoothDevices");
            }
            var btDevList = new List<XElement>(btDevices.Count);
            XElement btDevXml = null;

            foreach (KeyValuePair<string, string> btDev in btDevices)
            {
                btDevXml = new XElement("bluetoothDevice");
                btDevXml.SetAttributeValue("mac", btDev.Key);
                btDevXml.SetAttributeValue("name", btDev.Value);
                btDevList.Add(btDevXml);
            }

            return new XElement("knownBluetoothDevices", btDevList.ToArray());
        }

        /// <summary>
        /// When defaults are written, CreateStoreEntryFile also sets _settings along the way; the
        /// element loaded here then replaces it.
        /// </summary>
        private XElement CheckDoc()
        {
            var hasFile = File.Exists(_pathToSettingsFile);
            if (!hasFile)
            {
                CreateStoreEntryFile();
            }

            XElement result = null;

            try
            {
                result = XElement.Load(_pathToSettingsFile);
            }
            catch (Exception)
            {
                //  previous document could not be loaded. create new one...
                File.Copy(_pathToSettingsFile,_pathToSettingsFile+".bak",true);
                CreateStoreEntryFile();
                result = XElement.Load(_pathToSettingsFile);
            }

            return result;
        }

        private void CreateStoreEntryFile()
        {
            SetSettings(new AppSettings());
            SaveCacheInternal();
        }

        /// <summary>
        /// The old file is deleted first and then written fresh. A path with no directory part
        /// gives an empty folder and skips directory creation. Output is indented, with each
        /// attribute on its own line.
        /// </summary>
        private void SaveCacheInternal()
        {
            var fileExists = File.Exists(_pathToSettingsFile);
            if (fileExists)
            {
                File.Delete(_pathToSettingsFile);
            }

            string folder = Path.GetDirectoryName(_pathToSettingsFile);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            using (XmlWriter writer = XmlWriter.Create(_pathToSettingsFile, new XmlWriterSettings { Indent = true, NewLineOnAttributes = true }))
            {
                _settings.Save(writer);
            }
        }
    }
}
