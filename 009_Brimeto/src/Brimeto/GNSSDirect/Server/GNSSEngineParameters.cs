namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// URI parameter names that the GNSS engine factory reads (DefaultGNSSEngineFactory.UpdateParameters).
    /// </summary>
    public static class GNSSEngineParameters
    {
        public const string GNSSDataFolderParameter = "GNSS_DATA_FOLDER";
    }
}
