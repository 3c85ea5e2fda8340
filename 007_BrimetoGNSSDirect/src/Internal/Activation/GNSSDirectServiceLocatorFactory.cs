/*
 * Builds a GNSSDirectServiceLocator for a Context; Locate on it binds the service and raises
 * Located or NotLocated.
 */
namespace Brimeto.GNSSDirect.Internal.Activation
{
    [CLSCompliantEx(true)]
    internal static class GNSSDirectServiceLocatorFactory
    {
        // public method
        public static IGNSSDirectServiceLocator Create(Android.Content.Context context)
        {
            return new GNSSDirectServiceLocator( context );
        }
    }
}
