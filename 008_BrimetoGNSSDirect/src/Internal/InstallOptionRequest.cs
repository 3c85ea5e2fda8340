namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// An internal class holding a request to create an install option.
    /// </summary>
    internal class InstallOptionRequest
    {
        /// <summary>
        /// The receiver option key to suppport installation.
        /// </summary>
        public string OptionKey { get; internal set; } = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public InstallOptionRequest()
        {
        }

        /// <summary>
        /// Instantiates the request with the specified key.
        /// </summary>
        /// <param name="optionKey">Receiver option key</param>
        public InstallOptionRequest(string optionKey)
        {
            // A null key gets its own exception type, so callers can tell a null key apart from an
            // empty one; keep this check before the empty check.
            if (optionKey == null)
            {
                throw new System.ArgumentNullException();
            }
            if (string.IsNullOrEmpty(optionKey))
            {
                throw new System.ArgumentException();
            }

            // OptionKey is set only after both checks pass, so this constructor never leaves a
            // null or empty key.
            OptionKey = optionKey;
        }        

    }
}
