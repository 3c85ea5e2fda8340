namespace UIFramework
{
    /// <summary>
    /// Keys of the application resources that hold menu images.
    /// </summary>
    public static class ConstUri
    {
        public const string MenuCONNECTION = "MenuCONNECTION";
    }
}
