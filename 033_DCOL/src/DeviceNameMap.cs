/*
 * Resolves device names to alias strings using static tables filled from ResourceText when the
 * type is first used. TryResolveAlias first tries a '#'-delimited marker inside the name. If there
 * is none, or it is not a key, it falls back to TryFindKnownName, which takes the first known name
 * contained in the input, and looks that name up. ValidNames and NameMap expose read-only views of
 * the same tables.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal static class DeviceNameMap
{
    /// <summary>
    /// The first match in array order wins, and the search is a case-sensitive substring test; a
    /// null name throws.
    /// </summary>
    internal static bool TryFindKnownName(string name, out string knownName) {
        knownName = null;
        foreach (string str in knownNames) {
            if (name.Contains(str)) {
                knownName = str;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The key runs from the first '#' to the last one inclusive, so "ab#8762#cd" yields "#8762#".
    /// With a single '#' both indexes are equal and the key is just "#".
    /// </summary>
    internal static bool TryResolveAlias(string name, out string alias) {
        alias = null;
        int firstMarker = name.IndexOf('#');
        int lastMarker = name.LastIndexOf('#');
        // When the marker is missing or not a key, this falls through to the known-name search
        // instead of failing.
        if (firstMarker >= 0) {
            string key = name.Substring(firstMarker, (lastMarker - firstMarker) + 1);
            if (aliases.TryGetValue(key, out alias)) {
                return true;
            }
        }
        string knownName = null;
        if (!TryFindKnownName(name, out knownName)) {
            return false;
        }
        // Both known names are also registered as keys below, under the same resource ids, so a
        // found name normally has an alias.
        return aliases.TryGetValue(knownName, out alias);
    }

    public static ReadOnlyCollection<string> ValidNames
    {
        get
        {
            return validNames;
        }
    }
    public static ReadOnlyDictionary<string, string> NameMap
    {
        get
        {
            return nameMap;
        }
    }
    private static string[] knownNames = {
        ResourceText.GetString(17298),
        ResourceText.GetString(17289)
    };
    /// <summary>
    /// Several keys share one value, so different inputs can resolve to the same alias. Two
    /// resource strings that come back equal would make the initializer's Add throw and fail the
    /// type's initialisation.
    /// </summary>
    private static Dictionary<string, string> aliases = new Dictionary<string, string>() {
        {
            ResourceText.GetString(17284),
            ResourceText.GetString(17341)
        },
        {
            ResourceText.GetString(17336),
            ResourceText.GetString(17329)
        },
        {
            ResourceText.GetString(17324),
            ResourceText.GetString(17317)
        },
        {
            ResourceText.GetString(17241),
            ResourceText.GetString(17238)
        },
        {
            ResourceText.GetString(17228),
            ResourceText.GetString(17238)
        },
        {
            ResourceText.GetString(17221),
            ResourceText.GetString(17218)
        },
        {
            ResourceText.GetString(17268),
            ResourceText.GetString(17261)
        },
        {
            ResourceText.GetString(17249),
            ResourceText.GetString(17261)
        },
        {
            ResourceText.GetString(17298),
            ResourceText.GetString(17182)
        },
        {
            ResourceText.GetString(17289),
            ResourceText.GetString(17170)
        }
    };
    /// <summary>
    /// These wrappers are views, not copies. They must stay declared after knownNames and aliases,
    /// because static fields initialise in textual order and an earlier wrapper would receive null
    /// and throw.
    /// </summary>
    private static ReadOnlyCollection<string> validNames = new ReadOnlyCollection<string>(knownNames);
    private static ReadOnlyDictionary<string, string> nameMap = new ReadOnlyDictionary<string, string>(aliases);

    public static class ProtocolCodes
    {
        public const string GswCode = "GSW3";
        public const string GsdCode = "GSD4";
    }
    /// <summary>
    /// Each token is enclosed in '#', the form TryResolveAlias extracts as a lookup key.
    /// </summary>
    public static class MarkerTokens
    {
        public const string Token8762 = "#8762#";
        public const string Token8763 = "#8763#";
        public const string Token8766 = "#8766#";
        public const string Token9801 = "#9801#";
        public const string Token9802 = "#9802#";
        public const string Token9803 = "#9803#";
        public const string Token9804 = "#9804#";
        public const string Token9805 = "#9805#";
    }
}
