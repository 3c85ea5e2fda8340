using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions
{
    /// <summary>
    /// What the platform's app hands to <see cref="Bootstrapper.Run"/>: its log file, its
    /// translations and its handling of an unhandled exception.
    /// </summary>
    public interface IPlatformSupport
    {
        /// <summary>
        /// The log file; it may be built from <see cref="Bootstrapper.AppClientDataFolder"/>.
        /// </summary>
        string LogPath { get; }

        /// <summary>
        /// The catalog the app's texts are translated through.
        /// </summary>
        Catalog VernacularImplementation { get; }

        void SubscribeToPlatformEvents(LastChanceHandler lastChance);

        /// <summary>
        /// Runs last in <see cref="Bootstrapper.Run"/>.
        /// </summary>
        void EventLoop();
    }
}
