using Brimeto.GNSSDirect.Server;

/// <summary>
/// Associates a receiver operation with whether it is active.
/// </summary>
internal class ReceiverOperationStatus
{
    public bool IsActive { get; private set; }

    public IReceiverOperation ReceiverOperation { get; private set; }

    /// <summary>
    /// Both values are fixed at construction; a change in activity needs a new status record.
    /// </summary>
    public ReceiverOperationStatus(IReceiverOperation operation, bool isActive)
    {
        ReceiverOperation = operation;
        IsActive = isActive;
    }
}
