namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Utilities
{
    /// <summary>
    /// The shared detector the window frames use, and the registry names TabletDetector.cs reads.
    /// </summary>
    public partial class TabletDetector
    {
        private static TabletDetector _instance;

        /// <summary>
        /// Created on first use.
        /// </summary>
        public static TabletDetector Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TabletDetector();
                return _instance;
            }
        }

        /// <summary>
        /// The part of the Windows edition ID that names a tablet edition.
        /// </summary>
        const string TABLET_PC_EDITION_ID = "TabletPC";

        /// <summary>
        /// The value under the per-user ImmersiveShell key: 1 while tablet mode is on.
        /// </summary>
        const string ValueName = "TabletMode";

        /// <summary>
        /// The per-user key under HKEY_USERS; {0} is the user's SID. Its backslashes are doubled
        /// (as in SubKeyName) for the WMI query; the registry API reads a doubled one as one.
        /// </summary>
        const string RegistryUserKeyFormat = "{0}\\\\" + SubKeyName;

        /// <summary>
        /// WMI query for changes of the tablet mode value; {0} is the per-user key.
        /// </summary>
        const string TabletModeEventFormat = "SELECT * FROM RegistryValueChangeEvent WHERE Hive='" + KeyRootKey + "' AND KeyPath='{0}' AND ValueName='" + ValueName + "'";
    }
}
