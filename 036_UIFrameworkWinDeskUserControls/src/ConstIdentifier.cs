namespace UIFramework
{
    /// <summary>
    /// Names of menu icons, as the menu converters compare them.
    /// </summary>
    public static class ConstIdentifier
    {
        public const string CONNECTIONS = "CONNECTIONS";
    }
}
