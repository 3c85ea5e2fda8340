namespace Brimeto.GNSSDirect.Internal.Activation
{
    /// <summary>
    /// Provides an IGNSSDirectServiceLocator.
    /// </summary>
    [CLSCompliantEx(true)]
    internal static class GNSSDirectServiceLocatorFactory
    {
        /// <summary>
        /// Create an IGNSSDirectServiceLocator.
        /// </summary>
        /// <returns>IGNSSDirectServiceLocator from the factory.</returns>
        public static IGNSSDirectServiceLocator Create()
        {
            // Each call returns a new locator that the caller must dispose.
            return new GNSSDirectServiceLocator();
        }
    }
}
