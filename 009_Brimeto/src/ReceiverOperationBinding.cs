using Brimeto.GNSSDirect.Server;

/// <summary>
/// Associates a receiver operation with whether it is enabled.
/// </summary>
internal class ReceiverOperationBinding
{
    public IReceiverOperation ReceiverOperation { get; private set; }

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// Both values are fixed at construction; a change in enablement needs a new binding.
    /// </summary>
    public ReceiverOperationBinding(IReceiverOperation operation, bool isEnabled)
    {
        ReceiverOperation = operation;
        IsEnabled = isEnabled;
    }
}
