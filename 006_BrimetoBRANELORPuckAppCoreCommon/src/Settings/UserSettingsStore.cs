/*
 * Keeps the user settings for a GNSS receiver app as an XML tree, both in memory and on disk, with
 * one file per store name inside a folder. GetSettings walks the in-memory tree through a chain of
 * Extract and Get helpers. Each helper fills a fresh default object and overwrites only the fields
 * whose elements are present and non-empty. SetSettings runs the matching Create helpers to
 * rebuild the whole tree from a UserSettings object and stamps the version attribute. ChangeStore
 * and LoadStore replace the tree with a file's contents, writing a default file first when none
 * exists or the file cannot be parsed, and SaveCache writes the tree back to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core.Crypto;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Class to manage user settings.
    /// </summary>
    public class UserSettingsStore
    {
        #region members

        /// <summary>
        /// Folder that holds every store file. SaveStore creates it if it does not exist.
        /// </summary>
        private string m_storeFolder;

        /// <summary>
        /// Name of the active store. Together with the folder and extension, it picks the file that
        /// LoadStore reads and SaveCache writes.
        /// </summary>
        private string m_storeName;

        /// <summary>
        /// Extension passed into the store file name format together with the store name.
        /// </summary>
        private string m_storeExtension;

        /// <summary>
        /// Root element of the active store, held in memory. GetSettings reads only from this tree,
        /// SetSettings and LoadStore replace it whole, and nothing reaches disk until SaveStore
        /// runs.
        /// </summary>
        private XElement m_store;

        #endregion

#region ctors

        /// <summary>
        /// Constructor for UserSettingsStore taking a store folder, store name and store extension.
        /// </summary>
        /// <param name="storeFolder"> The store folder. </param>
        /// <param name="storeName"> The store name. </param>
        /// <param name="storeExtension"> The store extension. </param>
        public UserSettingsStore(string storeFolder, string storeName, string storeExtension)
        {
            // Folder and extension must be set before ChangeStore runs, because StorePath combines
            // them with the name to locate the file.
            StoreFolder = storeFolder;
            StoreExtension = storeExtension;
            // Store is still null here, so GetSettings returns plain defaults and SetSettings
            // turns them into a default tree. ChangeStore then replaces that tree with the file's
            // contents.
            this.SetSettings(GetSettings());
            // Loads the file for storeName. If there is no file yet, a default one is written
            // first.
            this.ChangeStore(storeName);
        }

#endregion ctors

#region props

        /// <summary> Gets the version. </summary>
        /// <value>   The version. </value>
        public string Version
        {
            get
            {
                // SetSettings writes this attribute with Constants.Version, so a freshly built
                // tree reports that value, while a loaded tree reports whatever its file holds.
                return m_store.Attribute(Constants.VersionAttribute).Value;
            }
        }

        /// <summary>
        /// Gets the storeFolder.
        /// </summary>
        private string StoreFolder
        {
            get
            {
                return m_storeFolder;
            }

            set
            {
                m_storeFolder = value;
            }
        }

        /// <summary>
        /// Gets the storeName.
        /// </summary>
        private string StoreName
        {
            get
            {
                return m_storeName;
            }

            set
            {
                m_storeName = value;
            }
        }

        /// <summary>
        /// Gets the storeExtension.
        /// </summary>
        private string StoreExtension
        {
            get
            {
                return m_storeExtension;
            }

            set
            {
                m_storeExtension = value;
            }
        }

        /// <summary>
        /// Gets the full file path for the current store.
        /// </summary>
        private string StorePath
        {
            get
            {
                // Formats the file name from the store name and extension with
                // Constants.StoreFileFormat and joins it to the folder. Changing any of the three
                // points to a different file.
                return Path.Combine(StoreFolder, string.Format(Constants.StoreFileFormat, StoreName, StoreExtension));
            }
        }

        /// <summary>
        /// Gets the store.
        /// </summary>
        private XElement Store
        {
            get
            {
                return m_store;
            }

            set
            {
                m_store = value;
            }
        }

#endregion  props

#region methods

        /// <summary>
        /// Changes the active store to the store defined by the provided store name.
        /// </summary>
        /// <param name="storeName"> The store name. </param>
        public void ChangeStore(string storeName)
        {
            // The name is set before loading because LoadStore reads StorePath, which depends on
            // it.
            StoreName = storeName;
            // Any unsaved changes in the previous tree are dropped here. Call SaveCache first to
            // keep them.
            Store = LoadStore();
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <returns> The settings. </returns>
        public UserSettings GetSettings()
        {
            // Starts from defaults, so every field missing from the tree, or left unread after an
            // error, keeps its default value.
            UserSettings userSettings = new UserSettings();
            try
            {
                ReceiverConfiguration currentConfiguration = userSettings.ReceiverConfiguration;

                XElement rootXml = Store;

                // The root name is compared case-insensitively (the true argument). A null tree,
                // or a root with any other name, yields plain defaults.
                if (rootXml == null || string.Compare(Constants.SettingsElement, rootXml.Name.LocalName, true) != 0)
                {
                    return userSettings;
                }

                // Preferences are read first and gate everything else. Without this element the
                // receiver and realtime sections are not read, even if they are present.
                XElement preferencesXml = rootXml.Element(Constants.SettingsUserPreferencesElement);

                if (preferencesXml == null)
                {
                    return userSettings;
                }

                // Every Enum.Parse, bool.Parse and numeric conversion in the helpers throws on bad
                // text, such as "Maybe" for a bool. The catch below logs the error, and the method
                // returns whatever was filled in before the failure.
                UserPreferences userPrefs = ExtractPreferencesFromXml(preferencesXml);
                if (userPrefs != null)
                {
                    userSettings.UserPreferences = userPrefs;
                }

                ReceiverSettings receiverSettings = null;

                XElement configurationXml = rootXml.Element(Constants.SettingsReceiverConfigurationElement);

                if (configurationXml != null)
                {
                    XElement receiverXml = configurationXml.Element(Constants.SettingsReceiverElement);

                    // Yields a ReceiverSettings that keeps the default for any missing or empty
                    // child element.
                    receiverSettings = GetSettingsFromXml(receiverXml);
                    
                    if (receiverSettings != null)
                    {
                        currentConfiguration.ReceiverSettings = receiverSettings;
                    }

                    XElement realtimeXml = configurationXml.Element(Constants.SettingsRealtimeElement);
                    // A missing realtime section ends reading early, but the receiver settings
                    // already assigned above are kept.
                    if (realtimeXml == null)
                    {
                        return userSettings;
                    }

                    // userPrefs is passed by ref because the OmniSTAR reader stores the selection
                    // method, SVID, custom frequency and custom data rate in the preferences'
                    // RTXSatelliteSettings rather than in the realtime object.
                    RealtimeSettings realtimeSettings = GetRealtimeXmlFromXml(realtimeXml, ref userPrefs);
                    
                    if (realtimeSettings != null)
                    {
                        currentConfiguration.RealtimeSettings = realtimeSettings;
                    }
                }
            }
            catch (Exception exp)
            {
                // Parse errors are logged and swallowed, so callers receive a partly filled
                // UserSettings instead of an exception.
                Log.Instance<UserSettingsStore>(this).Error(exp.Message, exp);
            }

            return userSettings;
        }

        /// <summary>
        /// Sets the settings.
        /// </summary>
        /// <param name="userSettings"> The user settings. </param>
        public void SetSettings(UserSettings userSettings)
        {
            // Builds the whole tree from scratch. Nothing from the previous tree survives,
            // including any extra elements a loaded file carried.
            var pref = userSettings.UserPreferences;
            var dataCfg = userSettings.ReceiverConfiguration;
            var receiverSettings = dataCfg.ReceiverSettings;
            var realtimeSettings = dataCfg.RealtimeSettings;

            var prefXml = CreatePreferenceXml(pref);
            if (prefXml == null)
            {
                return;
            }

            var receivXml = CreateReceiverXml(receiverSettings);
            if (receivXml == null)
            {
                return;
            }

            // Preferences are passed along with the realtime settings because the OmniSTAR element
            // takes its satellite values from UserPreferences.RTXSatelliteSettings.
            var realTimeXml = CreateRealtimeXml(pref, realtimeSettings);
            if (realTimeXml == null)
            {
                return;
            }

            var confXml = new XElement(Constants.SettingsReceiverConfigurationElement, receivXml, realTimeXml);
            if (confXml == null)
            {
                return;
            }

            // Replaces the tree in memory only. SaveCache must be called to write it to StorePath.
            Store = new XElement(
                           Constants.SettingsElement,
                           prefXml,
                           confXml);

            // This stamp is what the Version property reads back.
            Store.SetAttributeValue(Constants.VersionAttribute, Constants.Version);
        }
        #endregion methods

        /// <summary>
        /// saves the cache.
        /// </summary>
        public void SaveCache()
        {
            // Writes the in-memory tree to the active store's file, replacing any existing file.
            SaveStore(StorePath);
        }

        #region helpers

        /// <summary>
        /// Every element is optional: a missing or empty one leaves the UserPreferences default in
        /// place. Enum text is parsed case-insensitively, so a member name written in any letter
        /// case matches.
        /// </summary>
        private UserPreferences ExtractPreferencesFromXml(XElement prefsXml)
        {
            UserPreferences userPreferences = new UserPreferences();

            // Get StartUpConnection.
            XElement element = prefsXml.Element(Constants.SettingsStartUpConnectionElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // Enum.Parse also accepts numeric text and comma-separated names. It throws
                // ArgumentException on an unknown name, which ends GetSettings' parse at this
                // point.
                userPreferences.StartupConnection =
                    (UserSettingsValues.StartUpConnectionType)
                    Enum.Parse(typeof(UserSettingsValues.StartUpConnectionType), element.Value, true);
            }

            element = prefsXml.Element(Constants.SettingsUnitSystemElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                userPreferences.UnitSystem =
                    (UserSettingsValues.UnitSystemType)
                    Enum.Parse(typeof(UserSettingsValues.UnitSystemType), element.Value, true);
            }

            element = prefsXml.Element(Constants.SettingsPositionDisplayFormatElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                userPreferences.PositionDisplayFormat =
                    (UserSettingsValues.PositionDisplayFormatType)
                    Enum.Parse(
                        typeof(UserSettingsValues.PositionDisplayFormatType),
                        element.Value,
                        true);
            }

            element = prefsXml.Element(Constants.SettingsPositionSourceElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                userPreferences.SelectedPositionSource =
                    (ConnectionType)Enum.Parse(typeof(ConnectionType), element.Value, true);
            }

            // Get NMEAOutput Settings.
            element = prefsXml.Element(Constants.SettingsNMEAOutputMessagesElement);
            // A present but childless element yields an empty list rather than the default, while
            // an absent element keeps the default.
            if (element != null)
            {
                userPreferences.NMEAOutputMessages = ExtractNMEAOutputMessagesFromXml(element);
            }

            element = prefsXml.Element(Constants.SettingsNMEAOutputVersionElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                userPreferences.NMEAOutputVersion =
                    (NMEAOutputSettings.NMEAOutputVersion)
                    Enum.Parse(typeof(NMEAOutputSettings.NMEAOutputVersion), element.Value, true);
            }

            element = prefsXml.Element(Constants.SettingsNMEAOutputPortNameElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // The port name is kept as raw text, with no check against available ports.
                userPreferences.NMEAOutputPortName = element.Value;
            }

            element = prefsXml.Element(Constants.SettingsNMEAOutputOnConnectElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // bool.Parse accepts "true" or "false" in any case, which matches the lowercase
                // text XElement writes for bool values.
                userPreferences.OutputNMEAOnConnect = bool.Parse(element.Value);
            }
            return userPreferences;
        }

        private List<NMEAOutputSettingsItem.NMEAOutputType> ExtractNMEAOutputMessagesFromXml(XElement messages)
        {
            var nMEAOutputMessages = new List<NMEAOutputSettingsItem.NMEAOutputType>();
            // Each message child becomes one list entry in document order, and duplicates are kept
            // as they are.
            var items = messages.Elements(Constants.SettingsNMEAOutputMessagesMessageElement);
            foreach (var item in items)
            {
                // Unlike the other fields, there is no empty check here, so a message element with
                // no text makes Enum.Parse throw.
                nMEAOutputMessages.Add((NMEAOutputSettingsItem.NMEAOutputType)Enum.Parse(typeof(NMEAOutputSettingsItem.NMEAOutputType), item.Value, true));
            }
            return nMEAOutputMessages;
        }

        /// <summary>
        /// Reads the elevation mask and four constellation flags. Each missing or empty element
        /// keeps the ReceiverSettings default.
        /// </summary>
        private ReceiverSettings GetSettingsFromXml(XElement b)
        {
            ReceiverSettings rs = new ReceiverSettings();

            // Get ElevationMask.
            XElement element = b.Element(Constants.SettingsElevationMaskElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // Convert.ToByte throws OverflowException outside 0–255 (for example "300") and
                // FormatException on non-numeric text. Either one aborts GetSettings through its
                // catch.
                rs.ElevationMask = Convert.ToByte(element.Value);
            }

            element = b.Element(Constants.SettingsEnableGLONASSElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rs.EnableGLONASS = bool.Parse(element.Value);
            }

            element = b.Element(Constants.SettingsEnableGalileoElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rs.EnableGalileo = bool.Parse(element.Value);
            }

            element = b.Element(Constants.SettingsEnableBeiDouElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rs.EnableBeiDou = bool.Parse(element.Value);
            }

            element = b.Element(Constants.SettingsEnableQZSSElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rs.EnableQZSS = bool.Parse(element.Value);
            }

            return rs;
        }

        /// <summary>
        /// Each of the five sub-sections is read only when its element exists. Absent ones keep the
        /// RealtimeSettings defaults.
        /// </summary>
        private RealtimeSettings GetRealtimeXmlFromXml(XElement b, ref UserPreferences user)
        {
            var rt = new RealtimeSettings();

            XElement e = b.Element(Constants.SettingsSourceElement);
            if (e != null)
            {
                rt.RTCSettings = ExtractRTCSettingsFromXml(e);
            }
            
            e = b.Element(Constants.SettingsInternetElement);
            if (e != null)
            {
                rt.InternetSettings = ExtractInternetFromXml(e);
            }

            e = b.Element(Constants.SettingsOmniStarElement);
            if (e != null)
            {
                rt.OmniSTARSettings = ExtractOmniStarFromXml(e, ref user);
            }

            e = b.Element(Constants.SettingsSBASElement);
            if (e != null)
            {
                rt.SBASSettings = ExtractSBASFromXml(e);
            }

            e = b.Element(Constants.SettingsITRFEpochElement);
            if (e != null)
            {
                rt.ITRFEpochSettings = ExtractEpochFromXml(e);
            }

            return rt;
        }

        /// <summary>
        /// Reads the primary and backup correction sources by enum name. Absent or empty elements
        /// keep the defaults.
        /// </summary>
        private RTCSettings ExtractRTCSettingsFromXml(XElement b)
        {
            RTCSettings rTCSettings = new RTCSettings();
            XElement element = b.Element(Constants.SettingsRTCSourceElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rTCSettings.Source = (RTCSourceType)Enum.Parse(typeof(RTCSourceType), element.Value, true);
            }

            element = b.Element(Constants.SettingsRTCBackupSourceElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                rTCSettings.BackupSource = (RTCBackupSourceType)Enum.Parse(typeof(RTCBackupSourceType), element.Value, true);
            }

            return rTCSettings;
        }

        private RTCSettingsInternet ExtractInternetFromXml(XElement b)
        {
            var i = new RTCSettingsInternet();

            var element = b.Element(Constants.SettingsRTCInternetServerElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                i.Server = (InternetServerType)Enum.Parse(typeof(InternetServerType), element.Value, true);
            }

            element = b.Element(Constants.SettingsRTCInternetSourceBaseElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                i.SourceBase = (SourceBaseType)Enum.Parse(typeof(SourceBaseType), element.Value, true);
            }

            element = b.Element(Constants.SettingsRTCInternetUrlElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // The single-string Uri constructor needs an absolute URI and throws
                // UriFormatException otherwise.
                i.Uri = new Uri(element.Value);
            }

            i.NTRIPSettings = ExtractNTRIPFromXml(b.Element(Constants.SettingsRTCInternetSettingsNTRIPElement));

            return i;
        }

        private SettingsNTRIP ExtractNTRIPFromXml(XElement b)
        {
            var nTRIPSettings = new SettingsNTRIP();

            XElement element = b.Element(Constants.SettingsRTCInternetSettingsNTRIPUsernameElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // The username is stored and read as plain text.
                nTRIPSettings.Username = element.Value;
            }

            element = b.Element(Constants.SettingsRTCInternetSettingsNTRIPPasswordElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // The password is stored as base64 RSA ciphertext. DecryptTextRsa returns the text
                // unchanged if it cannot be decoded or decrypted, so a plain-text password placed
                // in the file still loads as written.
                nTRIPSettings.Password = DecryptTextRsa(element.Value);
            }

            element = b.Element(Constants.SettingsRTCInternetSettingsNTRIPSourceDetailsElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                nTRIPSettings.SourceDetails = element.Value;
            }

            return nTRIPSettings;
        }

        /// <summary>
        /// The service goes into the returned object, while the selection method, SVID, custom
        /// frequency and custom data rate go into user.RTXSatelliteSettings. The returned object's
        /// frequency, data rate and satellite are then derived from those preference values.
        /// </summary>
        private RTCSettingsOmniSTAR ExtractOmniStarFromXml(XElement b, ref UserPreferences user)
        {
            var o = new RTCSettingsOmniSTAR();

            XElement element = b.Element(Constants.SettingsRTCOmniStarServiceElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                o.Service = (OmniSTARServiceType)Enum.Parse(typeof(OmniSTARServiceType), element.Value, true);
            }
            
            element = b.Element(Constants.SettingsRTCOmniStarSelectionMethodElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                user.RTXSatelliteSettings.SelectionMethod = (UserSettingsValues.SatelliteSelectionMethodType)Enum.Parse(typeof(UserSettingsValues.SatelliteSelectionMethodType), element.Value, true);
            }

            element = b.Element(Constants.SettingsRTCOmniStarSVIDElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                user.RTXSatelliteSettings.SVID = (OmniSTARSatelliteType)Enum.Parse(typeof(OmniSTARSatelliteType), element.Value, true);
            }

            element = b.Element(Constants.SettingsRTCOmniStarCustomFrequencyElement);
            decimal freqMhz;
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // The string is kept in the preferences exactly as written, so it round-trips
                // unchanged on save.
                user.RTXSatelliteSettings.CustomFrequency = element.Value;
                // decimal.Parse uses the current culture's separators. If MillionMultiply is one
                // million, "1545.5" becomes 1545.5 × 1000000 = 1545500000 Hz, and Convert.ToInt64
                // rounds any fraction left over to the nearest whole number.
                freqMhz = decimal.Parse(user.RTXSatelliteSettings.CustomFrequency);

                // convert to Hz
                o.FrequencyHz = Convert.ToInt64(freqMhz * Constants.MillionMultiply);
            }

            element = b.Element(Constants.SettingsRTCOmniStarCustomDataRateElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                user.RTXSatelliteSettings.CustomDataRate = element.Value;
                // Convert.ToInt32 throws on non-integer text such as "1200.5".
                o.DataRate = Convert.ToInt32(user.RTXSatelliteSettings.CustomDataRate);
            }

            // Auto and ID both take the satellite from SVID. Custom marks the satellite as Custom
            // so the frequency and data rate above apply. Any other value leaves Satellite at its
            // default. If no selection element was read, the method already held in the
            // preferences decides.
            switch (user.RTXSatelliteSettings.SelectionMethod)
            {
                case UserSettingsValues.SatelliteSelectionMethodType.Auto:
                    o.Satellite = user.RTXSatelliteSettings.SVID;
                    break;

                case UserSettingsValues.SatelliteSelectionMethodType.ID:
                    o.Satellite = user.RTXSatelliteSettings.SVID;
                    break;

                case UserSettingsValues.SatelliteSelectionMethodType.Custom:
                    o.Satellite = OmniSTARSatelliteType.Custom;
                    break;
            }

            return o;
        }

        /// <summary>
        /// Reads only the test-mode flag. It accepts the "True" or "False" that CreateSBASElement
        /// writes, in any case.
        /// </summary>
        private RTCSettingsSBAS ExtractSBASFromXml(XElement b)
        {
            var s = new RTCSettingsSBAS();
            XElement element = b.Element(Constants.SettingsSBASAllowTestmode);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                s.AllowTestMode = bool.Parse(element.Value);
            }

            return s;
        }

        /// <summary>
        /// Reads the frame flag, tectonic plate and apply flag by enum name and the epoch as an
        /// integer. Each missing or empty element keeps its default.
        /// </summary>
        private RTCSettingsITRFEpoch ExtractEpochFromXml(XElement b)
        {
            var eT = new RTCSettingsITRFEpoch();
            XElement element = b.Element(Constants.SettingsITRFFrameFlagElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                eT.FrameFlag = (FrameFlagType)Enum.Parse(typeof(FrameFlagType), element.Value, true);
            }

            element = b.Element(Constants.SettingsITRFEpochValueElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                // Convert.ToInt32 throws on non-integer or out-of-range text, aborting GetSettings
                // through its catch.
                eT.Epoch = Convert.ToInt32(element.Value);
            }

            element = b.Element(Constants.SettingsITRFTectonicPlateElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                eT.TectonicPlate = (TectonicPlateType)Enum.Parse(typeof(TectonicPlateType), element.Value, true);
            }

            element = b.Element(Constants.SettingsITRFApplyFlagElement);
            if (element != null && !string.IsNullOrEmpty(element.Value))
            {
                eT.ApplyFlag = (ApplyFlagType)Enum.Parse(typeof(ApplyFlagType), element.Value, true);
            }

            return eT;
        }

        /// <summary>
        /// Every preference is written, including default ones. Null content produces an empty
        /// element, which the reader skips, so the default comes back on load. Enum values are
        /// written by name, matching Enum.Parse on read.
        /// </summary>
        private XElement CreatePreferenceXml(UserPreferences pref)
        {
            return new XElement(
                    Constants.SettingsUserPreferencesElement,
                    new XElement(Constants.SettingsStartUpConnectionElement, pref.StartupConnection),
                    new XElement(Constants.SettingsUnitSystemElement, pref.UnitSystem),
                    new XElement(Constants.SettingsPositionDisplayFormatElement, pref.PositionDisplayFormat),
                    new XElement(Constants.SettingsPositionSourceElement, pref.SelectedPositionSource),
                    CreateNMEAOutputMessagesElement(pref.NMEAOutputMessages),
                    new XElement(Constants.SettingsNMEAOutputVersionElement, pref.NMEAOutputVersion),
                    new XElement(Constants.SettingsNMEAOutputPortNameElement, pref.NMEAOutputPortName),
                    new XElement(Constants.SettingsNMEAOutputOnConnectElement, pref.OutputNMEAOnConnect));
        }

        private XElement CreateNMEAOutputMessagesElement(List<NMEAOutputSettingsItem.NMEAOutputType> nMEAOutputMessages)
        {
            // A null list is written as an empty element, which reads back as an empty list rather
            // than null.
            if (nMEAOutputMessages == null)
            {
                return new XElement(
                    Constants.SettingsNMEAOutputMessagesElement);
            }

            List<XElement> elements = new List<XElement>(nMEAOutputMessages.Count);
            foreach (NMEAOutputSettingsItem.NMEAOutputType type in nMEAOutputMessages)
            {
                // Each entry is written by its enum name as its own child, with duplicates
                // included, mirroring how ExtractNMEAOutputMessagesFromXml reads them.
                elements.Add(new XElement(Constants.SettingsNMEAOutputMessagesMessageElement, type));
            }

            return new XElement(Constants.SettingsNMEAOutputMessagesElement, elements.ToArray());
        }

        /// <summary>
        /// XElement writes the bools as lowercase "true" or "false" and the byte mask as decimal
        /// digits. These are the forms GetSettingsFromXml parses.
        /// </summary>
        private XElement CreateReceiverXml(ReceiverSettings rec)
        {
            return new XElement(
                Constants.SettingsReceiverElement,
                new XElement(Constants.SettingsElevationMaskElement, rec.ElevationMask),
                new XElement(Constants.SettingsEnableGLONASSElement, rec.EnableGLONASS),
                new XElement(Constants.SettingsEnableGalileoElement, rec.EnableGalileo),
                new XElement(Constants.SettingsEnableBeiDouElement, rec.EnableBeiDou),
                new XElement(Constants.SettingsEnableQZSSElement, rec.EnableQZSS));
        }

        private XElement CreateRealtimeXml(UserPreferences ctx, RealtimeSettings real)
        {
            // Writes all five realtime sub-sections, even when values are defaults, so a saved
            // file has every element GetRealtimeXmlFromXml looks up.
            return new XElement(
                Constants.SettingsRealtimeElement,
                CreateSourceElement(real.RTCSettings),
                CreateInternetElement(real.InternetSettings),
                CreateOmniSTARSettingsElement(ctx, real.OmniSTARSettings),
                CreateSBASElement(real.SBASSettings),
                CreateITRFEpochElement(real.ITRFEpochSettings));
        }

        /// <summary>
        /// Both sources are written by enum name, which ExtractRTCSettingsFromXml parses back.
        /// </summary>
        private XElement CreateSourceElement(RTCSettings rtcSettings)
        {
            return new XElement(
                Constants.SettingsSourceElement,
                new XElement(Constants.SettingsRTCSourceElement, rtcSettings.Source),
                new XElement(Constants.SettingsRTCBackupSourceElement, rtcSettings.BackupSource));
        }

        /// <summary>
        /// The Uri is written in its string form. A null Uri gives an empty element, which is
        /// skipped on read and leaves the default.
        /// </summary>
        private XElement CreateInternetElement(RTCSettingsInternet internetSettings)
        {
            return new XElement(
                    Constants.SettingsInternetElement,
                    new XElement(Constants.SettingsRTCInternetServerElement, internetSettings.Server),
                    new XElement(Constants.SettingsRTCInternetSourceBaseElement, internetSettings.SourceBase),
                    new XElement(Constants.SettingsRTCInternetUrlElement, internetSettings.Uri),
                    CreateNTRIPElement(internetSettings.NTRIPSettings));
        }

        private XElement CreateNTRIPElement(SettingsNTRIP nTRIPSettings)
        {
            // A null NTRIP object gives an empty element. On read, that yields a SettingsNTRIP
            // with defaults rather than null.
            if (nTRIPSettings == null)
            {
                return new XElement(Constants.SettingsRTCInternetSettingsNTRIPElement);
            }

            // The password is encrypted on every save, and OAEP padding is randomized, so the
            // stored text differs between saves even for the same password. A null or empty
            // password is written as an empty element.
            return new XElement(
                    Constants.SettingsRTCInternetSettingsNTRIPElement,
                    new XElement(Constants.SettingsRTCInternetSettingsNTRIPUsernameElement, nTRIPSettings.Username),
                    new XElement(Constants.SettingsRTCInternetSettingsNTRIPPasswordElement, EncryptTextRsa(nTRIPSettings.Password)),
                    new XElement(Constants.SettingsRTCInternetSettingsNTRIPSourceDetailsElement, nTRIPSettings.SourceDetails));
        }

        /// <summary>
        /// Create the xml element for the service, satellite selection, custom frequency and data rate.
        /// </summary>
        /// <param name="userPreferences"> The user preferences. </param>
        /// <param name="omniSTARSettings"> The omni star settings. </param>
        /// <returns> Returns XElement. </returns>
        public XElement CreateOmniSTARSettingsElement(UserPreferences userPreferences, RTCSettingsOmniSTAR omniSTARSettings)
        {
            // Only Service comes from omniSTARSettings; the other four values come from the
            // preferences. The settings object's frequency, data rate and satellite are not
            // written here; they are rebuilt on load from these strings.
            return new XElement(
                Constants.SettingsOmniStarElement,
                new XElement(Constants.SettingsRTCOmniStarServiceElement, omniSTARSettings.Service),
                new XElement(Constants.SettingsRTCOmniStarSelectionMethodElement, userPreferences.RTXSatelliteSettings.SelectionMethod),
                new XElement(Constants.SettingsRTCOmniStarSVIDElement, userPreferences.RTXSatelliteSettings.SVID),
                new XElement(Constants.SettingsRTCOmniStarCustomFrequencyElement, userPreferences.RTXSatelliteSettings.CustomFrequency),
                new XElement(Constants.SettingsRTCOmniStarCustomDataRateElement, userPreferences.RTXSatelliteSettings.CustomDataRate));
        }

        private XElement CreateSBASElement(RTCSettingsSBAS sBASSettings)
        {
            // Writes bool.TrueString or bool.FalseString ("True" or "False"), which bool.Parse
            // reads back in any case.
            return new XElement(
                Constants.SettingsSBASElement,
                new XElement(Constants.SettingsSBASAllowTestmode, sBASSettings.AllowTestMode ? bool.TrueString : bool.FalseString));
        }

        private XElement CreateITRFEpochElement(RTCSettingsITRFEpoch iTRFEpochSettings)
        {
            // The frame flag, tectonic plate and apply flag are written by enum name and the epoch
            // as an integer. These are the forms ExtractEpochFromXml parses.
            return new XElement(
                Constants.SettingsITRFEpochElement,
                new XElement(Constants.SettingsITRFFrameFlagElement, iTRFEpochSettings.FrameFlag),
                new XElement(Constants.SettingsITRFEpochValueElement, iTRFEpochSettings.Epoch),
                new XElement(Constants.SettingsITRFTectonicPlateElement, iTRFEpochSettings.TectonicPlate),
                new XElement(Constants.SettingsITRFApplyFlagElement, iTRFEpochSettings.ApplyFlag));
        }

        /// <summary>
        /// Returns the parsed contents of StorePath. A missing file is first written from defaults,
        /// and an unparsable one is copied aside and replaced with defaults before being read
        /// again.
        /// </summary>
        private XElement LoadStore()
        {
            string path = StorePath;

            if (!File.Exists(path))
            {
                // CreateDefaultStore also resets Store in memory to the default tree as a side
                // effect, before the file is read back.
                CreateDefaultStore(path);
            }

            XElement result = null;
            try
            {
                // Any XML parse or IO failure here falls through to the recovery path below.
                result = XElement.Load(path, LoadOptions.PreserveWhitespace);
            }
            catch (Exception)
            {
                // The unreadable file is copied next to itself with BackupExtension appended,
                // overwriting any earlier backup. Its contents are kept before the default file
                // replaces it.
                File.Copy(path, path + Constants.BackupExtension, true);
                CreateDefaultStore(path);
                // This second load runs without PreserveWhitespace and outside any try, so a
                // failure here propagates to the caller, such as the constructor or ChangeStore.
                result = XElement.Load(StorePath);
            }

            return result;
        }

        private void CreateDefaultStore(string path)
        {
            // Resets the in-memory tree to defaults and then writes it, so any unsaved changes
            // held in Store are lost.
            SetSettings(new UserSettings());
            
            SaveStore(path);
        }

        private void SaveStore(string path)
        {
            // The old file is removed and the whole tree is written anew, not merged with what was
            // there.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            // Directory.CreateDirectory also creates any missing parent folders of StoreFolder.
            if (!Directory.Exists(StoreFolder))
            {
                Directory.CreateDirectory(StoreFolder);
            }

            // Produces indented output with each attribute on its own line, so the version
            // attribute sits on a separate line inside the root tag.
            var settings = new XmlWriterSettings { Indent = true, NewLineOnAttributes = true };
            using (var xmlWriter = XmlWriter.Create(path, settings))
            {
                Store.Save(xmlWriter);
            }
        }

        /// <summary>
        /// Returns base64 ciphertext. For null or empty input, and for any failure (which is
        /// logged), it returns an empty string, which is saved as an empty element and so reads
        /// back as the default password.
        /// </summary>
        private string EncryptTextRsa(string value)
        {
            string encoded = string.Empty;
            try
            {
                // The key size sets only the provider's initial key. ImportParameters below
                // replaces that key with the parsed public key.
                using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(Constants.SecurityKeySize))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        var key = new AsnKeyParser(Convert.FromBase64String(RsaKeys.PublicKeyData))
                                      .ParseRSAPublicKey();
                        provider.ImportParameters(key);

                        // The text is UTF-8 encoded and encrypted with OAEP padding (the true
                        // argument) in a single block, with no chunking. Input too long for one
                        // block throws, and the method returns an empty string.
                        encoded = Convert.ToBase64String(provider.Encrypt(Encoding.UTF8.GetBytes(value), true));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<UserSettingsStore>(this).Error(ex.Message, ex);
            }

            return encoded;
        }

        private string DecryptTextRsa(string value)
        {
            // Starts as the input, so any failure, including non-base64 text, returns the stored
            // text unchanged.
            string plainText = value;

            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(Constants.SecurityKeySize))
                    {
                        var key = new AsnKeyParser(Convert.FromBase64String(RsaKeys.PrivateKeyData))
                                      .ParseRSAPrivateKey();
                        // Imports the parsed private key, which replaces the provider's initial
                        // key, so the ciphertext written by EncryptTextRsa can be decrypted.
                        provider.ImportParameters(key);

                        var dataToDecrypt = Convert.FromBase64String(value);
                        var outputDecrypt = provider.Decrypt(dataToDecrypt, true);
                        // The decrypted bytes are read back as UTF-8, the inverse of the encoding
                        // in EncryptTextRsa.
                        plainText = Encoding.UTF8.GetString(outputDecrypt);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance<UserSettingsStore>(this).Error(ex.Message, ex);
            }

            return plainText;
        }

        #endregion helpers

        /// <summary>
        /// Holds the RSA key data used to protect stored passwords.
        /// </summary>
        internal static class RsaKeys
        {
            /// <summary>
            /// Gets the base64 encoded private key.
            /// </summary>
            internal static string PrivateKeyData
            {
                // Base64 key data that AsnKeyParser parses as an RSA private key in
                // DecryptTextRsa.
                get
                {
                    return "<rsa-private-key-placeholder>";
                }
            }

            /// <summary>
            /// Gets the base64 encoded public key.
            /// </summary>
            internal static string PublicKeyData
            {
                // Base64 key data that AsnKeyParser parses as an RSA public key in EncryptTextRsa.
                get
                {
                    return "<rsa-public-key-placeholder>";
                }
            }
        }
    }
}
