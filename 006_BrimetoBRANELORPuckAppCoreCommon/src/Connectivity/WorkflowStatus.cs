namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    /// <summary>
    /// Initialized is pinned to 3, so no member has the value 2 and Disconnecting and Failed follow
    /// as 4 and 5.
    /// </summary>
    public enum WorkflowStatus
    {
        Disconnected,
        Initializing,
        Initialized = 3,
        Disconnecting,
        Failed,
        /// <summary>
        /// The workflow raises none of these; screens written for other states name them.
        /// </summary>
        Connecting,
        Waiting,
        WaitingForGNSSEngineConfiguration
    }
}
