using System.Collections.Generic;

namespace UIFramework.WinDesk.Resources
{
    /// <summary>
    /// Holds the configured frame parts, each with its resource.
    /// </summary>
    public static class ResourceRepository
    {
        private static Dictionary<ConfigurableUIElement, string> _parts = new Dictionary<ConfigurableUIElement, string>();

        /// <summary>
        /// Replaces the configured parts; null leaves none.
        /// </summary>
        public static void Initialize(Dictionary<ConfigurableUIElement, string> parts)
        {
            _parts = parts ?? new Dictionary<ConfigurableUIElement, string>();
        }
    }
}
