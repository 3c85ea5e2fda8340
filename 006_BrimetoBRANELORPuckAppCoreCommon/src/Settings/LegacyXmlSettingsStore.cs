/*
 * Keeps named settings as attributes on one Settings root element in an XML file, with an
 * in-memory cache in front of it. Reads check the cache first; on a miss they load the attribute
 * from disk and cache its text without marking anything to save. The public setters only update
 * the cache and set a dirty flag, and nothing reaches disk until SaveCache runs. SaveCache then
 * writes every cached entry, including ones that were only read. Each disk access reloads the
 * whole file, and lists are stored as one '|'-joined string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class LegacyXmlSettingsStore : ISettingsStore
    {
        private const char SettingsSeparator = '|';
        /// <summary>
        /// Value per setting name. Second is true when First is list text from SetValues, which
        /// makes SaveCache use the string overload of SaveSetting. It is false for single values
        /// from CacheSetting.
        /// </summary>
        private Dictionary<string, Pair<object, bool>> _cache;
        private bool _settingsCacheDirty;
        private string _settingsFilePath;
        public LegacyXmlSettingsStore(string settingsFilePath)
        {

            ChangeSettingsFile(settingsFilePath);

        }

        /// <summary>
        /// Settings file, full path
        /// </summary>
        public string SettingsFilePath
        {
            get => _settingsFilePath;
            private set => _settingsFilePath = value;
        }

        /// <summary>
        /// Drops all cached values and the pending dirty flag, so unsaved changes are lost and
        /// later reads go back to the file.
        /// </summary>
        public void ClearValueCache()
        {
            _cache = new Dictionary<string, Pair<object, bool>>();
            _settingsCacheDirty = false;
        }

        /// <summary>
        /// The dirty flag is left as it was, so a later SaveCache writes only what gets cached
        /// after the switch, into the new file.
        /// </summary>
        public void ChangeSettingsFile(string filePath)
        {
            SettingsFilePath = filePath;
            _cache = new Dictionary<string, Pair<object, bool>>();
        }

        public void SaveCache()
        {
            if (!_settingsCacheDirty)
            {
                return;
            }
            do
            {
                // The flag is cleared before writing, so anything that sets it again during the
                // pass causes another full pass.
                _settingsCacheDirty = false;
                // Every entry is written, not only changed ones, and each SaveSetting call reloads
                // and rewrites the whole file.
                foreach (var setting in _cache)
                {
                    if (setting.Value.Second)
                    {
                        SaveSetting(setting.Key, (string)setting.Value.First);
                        continue;
                    }
                    SaveSetting(setting.Key, setting.Value.First);
                }
            }
            while (_settingsCacheDirty);
        }

        public void SetDefaults(Dictionary<string, object> defaultsDictionary)
        {
        }

        public void SetValue(string name, int value)
        {
            CacheSetting(name, value, true);
        }

        public void SetValue(string name, string value)
        {
            CacheSetting(name, value, true);
        }

        public void SetValue(string name, bool value)
        {
            CacheSetting(name, value, true);
        }

        /// <summary>
        /// Return the value for the named setting if it exists, otherwise return the default value.
        /// </summary>
        public int GetValue(string name, int defaultValue)
        {
            // Cached text that is empty or is not an invariant-culture integer gives the default:
            // cached "42" returns 42, cached "abc" returns defaultValue.
            var result = defaultValue;
            if (_cache == null || !_cache.ContainsKey(name))
            {
                return GetValueFromDisk(name, defaultValue);
            }

            var cachedValue = ToCachedString(_cache[name].First);
            if (!string.IsNullOrEmpty(cachedValue))
            {
                try
                {
                    result = int.Parse(cachedValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        public string GetValue(string name, string defaultValue)
        {
            // A cached entry is returned as it is, even when empty; defaultValue is used only when
            // the text found is null.
            var stringValue = _cache != null && _cache.ContainsKey(name)
                ? (string)_cache[name].First
                : GetValueFromDisk(name, defaultValue);
            if (stringValue != null)
            {
                return stringValue;
            }

            return defaultValue;
        }

        public bool GetValue(string name, bool defaultValue)
        {
            var result = defaultValue;
            if (_cache == null || !_cache.ContainsKey(name))
            {
                return GetValueFromDisk(name, defaultValue);
            }

            // A value cached by SetValue(bool) becomes "True" or "False" here; empty or unparsable
            // text yields defaultValue.
            var cachedValue = ToCachedString(_cache[name].First);
            if (!string.IsNullOrEmpty(cachedValue))
            {
                try
                {
                    result = bool.Parse(cachedValue);
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        #region Collection interface implementation

        public void SetValues(string name, IList<int> values)
        {
            // The list is joined into '|' text now and marked as list text, but it stays unsaved
            // until SaveCache.
            var valuesText = ConvertValuesToString(values);
            SetValues(name, valuesText, true);
        }

        public void SetValues(string name, IList<string> values)
        {
            var valuesText = ConvertValuesToString(values);
            SetValues(name, valuesText, true);
        }

        public void SetValues(string name, IList<bool> values)
        {
            var valuesText = ConvertValuesToString(values);
            SetValues(name, valuesText, true);
        }

        public IList<string> GetValues(string name, IList<string> defaultValue)
        {
            return GetValuesOf(name, defaultValue);
        }

        public IList<int> GetValues(string name, IList<int> defaultValue)
        {
            return GetValuesOf(name, defaultValue);
        }

        public IList<bool> GetValues(string name, IList<bool> defaultValue)
        {
            return GetValuesOf(name, defaultValue);
        }

        #endregion Collection interface implementation

        #region Private members

        /// <summary>
        /// Formats with the invariant culture so cached ints read back through int.Parse; null
        /// stays null.
        /// </summary>
        private static string ToCachedString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private XElement GetWorkingElement()
        {
            if (!File.Exists(SettingsFilePath))
            {
                CreateSettingsFile();
            }

            XElement workElement = null;
            try
            {
                workElement = XElement.Load(SettingsFilePath);
            }
            catch (Exception)
            {
                // Any load failure counts as a damaged file. It is copied over path.bkup,
                // replacing an earlier backup, then replaced by an empty Settings file, so every
                // stored setting reads as absent afterwards.
                File.Copy(SettingsFilePath, SettingsFilePath + ".bkup", true);
                CreateSettingsFile();
                workElement = XElement.Load(SettingsFilePath);
            }

            return workElement;
        }

        private void CreateSettingsFile()
        {
            // Deleting first means this always leaves just an empty root element, whatever the
            // file held.
            if (File.Exists(SettingsFilePath))
            {
                File.Delete(SettingsFilePath);
            }

            string settingsFileDirectory = Path.GetDirectoryName(SettingsFilePath);
            if (!string.IsNullOrEmpty(settingsFileDirectory) && !Directory.Exists(settingsFileDirectory))
            {
                Directory.CreateDirectory(settingsFileDirectory);
            }

            var root = new XElement("Settings");
            using (var writer = XmlWriter.Create(SettingsFilePath, new XmlWriterSettings { Indent = true, NewLineOnAttributes = true }))
            {
                root.Save(writer);
            }
        }

        private string GetAttributeValue(XElement element, XName name)
        {
            // Attribute names are unique on one element, so this yields that value, or null when
            // it is absent.
            return element.Attributes().Where(a => a.Name == name).Select(a => a.Value).SingleOrDefault();
        }

        private void SaveSetting(string name, object value)
        {
            // Load and save errors are logged and swallowed, so the caller does not learn that the
            // write failed.
            try
            {
                var root = GetWorkingElement();
                root.SetAttributeValue(name, value);

                root.Save(SettingsFilePath);
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(string.Format("Error trying to save setting [{0}] with value [{1}]", name, value.ToString() ?? "<null>"), ex);
            }
        }

        /// <summary>
        /// Write the value to the in memory cache.
        /// </summary>
        /// <param name="dirtyCache">If true will cause the setting to be saved to disk when <see cref="SaveCache"/> is called.</param>
        private void CacheSetting(string name, object value, bool dirtyCache)
        {
            try
            {
                // The false in the pair marks a single value; a later SetValues on the same name
                // replaces it with list text.
                if (!_cache.ContainsKey(name))
                {
                    _cache.Add(name, new Pair<object, bool>(value, false));
                }
                else
                {
                    _cache[name] = new Pair<object, bool>(value, false);
                }

                // Disk reads pass false, so loading a value does not by itself cause SaveCache to
                // write.
                if (dirtyCache)
                {
                    _settingsCacheDirty = true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(string.Format("Error trying to cache setting [{0}] with value [{1}]", name, value.ToString() ?? "<null>"), ex);
            }
        }

        private IList<T> GetValuesOf<T>(string name, IList<T> defaultValue)
        {
            if (_cache != null && _cache.ContainsKey(name))
            {
                var serializedValues = (string)_cache[name].First;
                return GetValuesFromSerializedData<T>(serializedValues);
            }

            return GetValuesFromDisk(name, defaultValue);
        }

        private IList<T> GetValuesFromDisk<T>(string name, IList<T> defaultValue)
        {
            var workingElement = GetWorkingElement();
            if (workingElement != null)
            {
                var valueStringAttribute = workingElement.Attribute(name);
                // An attribute that is present but empty is treated like a missing one.
                if (valueStringAttribute != null && !string.IsNullOrEmpty(workingElement.Attribute(name).Value))
                {
                    var serializedData = workingElement.Attribute(name).Value;
                    SetValues(name, serializedData, false);
                    return GetValuesFromSerializedData<T>(serializedData);
                }
            }

            // Unlike the single-value readers, a missing list writes its default to disk at once
            // and returns the caller's own list without caching it. For default [1, 2] the file
            // gets "1|2", which the next read finds and caches. An empty default is stored as an
            // empty attribute, which reads as missing again.
            SaveValues(name, defaultValue);
            return defaultValue;
        }

        private IList<T> GetValuesFromSerializedData<T>(string serializedData)
        {
            // Split on '|' with no escaping, so a stored string that holds '|' comes back as
            // several items; an empty string gives an empty list.
            if (string.IsNullOrEmpty(serializedData))
            {
                return new List<T>();
            }

            // Each piece goes through Convert.ChangeType with the invariant culture: "1|2|3" as
            // int gives [1, 2, 3]. A piece that does not convert, such as "x" for int, throws out
            // of this method.
            return serializedData.Split(new char[] { SettingsSeparator })
                .Select(serializedValue => Convert.ChangeType(serializedValue, typeof(T), CultureInfo.InvariantCulture))
                .Cast<T>()
                .ToList();
        }

        private void SaveValues<T>(string name, IList<T> values)
        {
            var valuesText = ConvertValuesToString(values);
            SaveSetting(name, valuesText);
        }

        private string ConvertValuesToString<T>(IList<T> values)
        {
            var valuesText = string.Empty;
            // Null items are skipped, and a separator is added only after non-empty text, so
            // leading empty strings vanish: ["", "a", "", "b"] becomes "a||b".
            foreach (var value in values)
            {
                if (value == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(valuesText))
                {
                    valuesText += SettingsSeparator;
                }

                valuesText += value;
            }

            return valuesText;
        }

        private void SetValues(string name, string valuesText, bool dirtyCache)
        {
            try
            {
                if (!_cache.ContainsKey(name))
                {
                    _cache.Add(name, new Pair<object, bool>(valuesText, true));
                }
                else
                {
                    _cache[name] = new Pair<object, bool>(valuesText, true);
                }

                if (dirtyCache)
                {
                    _settingsCacheDirty = true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(string.Format("Error trying to cache setting [{0}] with value [{1}]", name, valuesText.ToString() ?? "<null>"), ex);
            }
        }

        private int GetValueFromDisk(string name, int defaultValue)
        {
            var result = defaultValue;
            var stringValue = GetAttributeValue(GetWorkingElement(), name);

            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    // The raw text is cached before parsing. Text that is not a number stays
                    // cached, and every later GetValue(int) returns the default from the cache
                    // without rereading the file.
                    CacheSetting(name, stringValue, false);

                    result = int.Parse(stringValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        private string GetValueFromDisk(string name, string defaultValue)
        {
            var stringValue = GetAttributeValue(GetWorkingElement(), name);
            // Unlike the int and bool readers, this one counts an empty attribute as a value,
            // caching and returning it.
            if (stringValue != null)
            {
                CacheSetting(name, stringValue, false);
                return stringValue;
            }
            return defaultValue;
        }

        private bool GetValueFromDisk(string name, bool defaultValue)
        {
            var result = defaultValue;
            var stringValue = GetAttributeValue(GetWorkingElement(), name);

            if (!string.IsNullOrEmpty(stringValue))
            {
                try
                {
                    CacheSetting(name, stringValue, false);

                    result = bool.Parse(stringValue);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// This is the string overload that SaveCache uses for list text; it writes the same way as
        /// the object overload.
        /// </summary>
        private void SaveSetting(string name, string value)
        {
            try
            {
                var workingElement = GetWorkingElement();
                workingElement.SetAttributeValue(name, value);
                workingElement.Save(SettingsFilePath);
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(string.Format("Error trying to save setting [{0}] with value [{1}]", name, value.ToString() ?? "<null>"), ex);
            }
        }
        #endregion Private members
    }
}
