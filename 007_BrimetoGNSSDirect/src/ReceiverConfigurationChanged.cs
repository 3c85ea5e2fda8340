
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Contains information about current receiver configuration and changes.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverConfigurationChanged
    {
        /// <summary>
        /// Gets the current configuration of the &#160;GNSS Direct.
        /// </summary>
        public ReceiverConfiguration Current
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the current configuration changes.
        /// </summary>
        public ReceiverConfigurationChangeset CurrentChanges
        {
            get;
            internal set;
        }

        internal ReceiverConfigurationChanged(ReceiverConfiguration configuration, ReceiverConfigurationChangeset changes)
        {
            // Stores the configuration reference as given, without copying, so later edits to that
            // object are visible through Current.
            Current = configuration;
            CurrentChanges = changes;
        }
    };
}
