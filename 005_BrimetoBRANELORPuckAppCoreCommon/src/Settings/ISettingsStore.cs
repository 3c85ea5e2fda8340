using System.Collections.Generic;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    /// <summary>
    /// This interface should be used when direct access to a map of values is needed.
    /// </summary>
    public interface ISettingsStore
    {
        /// <summary>
        /// Changes the settings file that this settings store will use as the file to load. This will happen 
        /// synchronously
        /// </summary>
        /// <param name="settingsFilePath">The new settings file to use.  If this file does not exist a new one will be created</param>
        void ChangeSettingsFile(string settingsFilePath);

        /// <summary>
        /// Clear all cached values, so they will be read directly from the file.
        /// </summary>
        void ClearValueCache();

        /// <summary>
        /// Saves the existing cache to the disk immediately
        /// </summary>
        void SaveCache();

        /// <summary>
        /// Provides a way to supply a collection of default settings.  If the exists in the
        /// file, the defaults will be ignored.
        /// </summary>
        /// <param name="defaultsDictionary">A dictionary</param>
        void SetDefaults(Dictionary<string, object> defaultsDictionary);

        // ---------------------------------------------------------------------
        // Scalar setters

        void SetValue(string name, int value);

        /// <summary>
        /// The setters and getters are overloaded by value type, so the type of the argument
        /// chooses which value is stored or read.
        /// </summary>
        void SetValue(string name, string value);

        void SetValue(string name, bool value);

        // ---------------------------------------------------------------------
        // Scalar getters

        int GetValue(string name, int defaultValue);

        string GetValue(string name, string defaultValue);

        bool GetValue(string name, bool defaultValue);

        // ---------------------------------------------------------------------
        // List setters

        void SetValues(string name, IList<int> values);

        void SetValues(string name, IList<string> values);

        void SetValues(string name, IList<bool> values);

        // ---------------------------------------------------------------------
        // List getters

        IList<string> GetValues(string name, IList<string> defaultValue);

        IList<int> GetValues(string name, IList<int> defaultValue);

        IList<bool> GetValues(string name, IList<bool> defaultValue);
    }
}
