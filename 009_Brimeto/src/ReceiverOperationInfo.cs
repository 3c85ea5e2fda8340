/*
 * Pairs a receiver operation type with a flag saying whether it is an extension.
 */
using System;
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using System.Globalization;

internal class ReceiverOperationInfo : IReceiverOperation
{
    public ReceiverOperationType Operation { get; set; }
    public bool IsExtension { get; set; }

    public ReceiverOperationInfo(ReceiverOperationType operation, bool isExtension)
    {
        this.Operation = operation;
        this.IsExtension = isExtension;
    }

    public override string ToString()
    {
        // Uses the invariant culture, giving "[OP =" followed by the operation and "]".
        return string.Format(CultureInfo.InvariantCulture,
#pragma warning disable CA1305 // Specify IFormatProvider
            "[OP ={0}]",
#pragma warning restore CA1305 // Specify IFormatProvider
            this.Operation);
    }

    /// <summary>
    /// Reports every port as affected; being virtual, a subclass can narrow this.
    /// </summary>
    public virtual bool Affects(ReceiverPort receiverPort)
    {
        return true;
    }
}
