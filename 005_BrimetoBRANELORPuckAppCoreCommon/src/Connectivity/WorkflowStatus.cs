/*
 * Workflow statuses carried by the event data; the values are explicit, and 2 is not assigned.
 */
using Brimeto.Logging;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public enum WorkflowStatus
    {
        Disconnected = 0,
        Initializing = 1,
        Initialized = 3,
        Disconnecting = 4,
        Failed = 5
    }
}
