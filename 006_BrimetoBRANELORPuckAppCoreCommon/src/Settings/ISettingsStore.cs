/*
 * Declares a store for named settings backed by a file that can be switched, with a value cache
 * that can be cleared or saved. Values are int, string or bool, each stored singly or as a list,
 * and every getter takes a default value.
 */
using System.Collections.Generic;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Uses the usual sender-and-arguments event shape. No member of ISettingsStore declares an
    /// event of this type.
    /// </summary>
    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    public interface ISettingsStore
    {
        void ChangeSettingsFile(string settingsFilePath);

        void ClearValueCache();

        void SaveCache();

        /// <summary>
        /// Defaults are keyed by setting name and boxed as object values.
        /// </summary>
        void SetDefaults(Dictionary<string, object> defaultsDictionary);

        void SetValue(string name, int value);

        void SetValue(string name, string value);

        void SetValue(string name, bool value);

        int GetValue(string name, int defaultValue);

        string GetValue(string name, string defaultValue);

        bool GetValue(string name, bool defaultValue);

        void SetValues(string name, IList<int> values);

        void SetValues(string name, IList<string> values);

        void SetValues(string name, IList<bool> values);

        IList<string> GetValues(string name, IList<string> defaultValue);

        IList<int> GetValues(string name, IList<int> defaultValue);

        IList<bool> GetValues(string name, IList<bool> defaultValue);
    }
}
