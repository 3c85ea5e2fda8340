/*
 * Forwards converted messages to DataReceived subscribers after the base class has handled them.
 * Only messages that are non-null and report IsValid are published, so subscribers never receive a
 * failed conversion.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;

/// <summary>
/// Input converter for the DCOL Protocol. 
/// Derives from BasicInputConverter, and stages DCOL-specific processing.
/// </summary>
internal sealed class ReceivedDataConverter : Brimeto.PacificBay.Device.Framework.Basic.BasicInputConverter<ReceivedFrameData, IExtendedReceivedMessage>
{
    public event ProtectedEventHandler<IExtendedReceivedMessage> DataReceived;

    public ReceivedDataConverter(Brimeto.PacificBay.Device.Framework.Basic.IBasicReceivedDataFactory<ReceivedFrameData, IExtendedReceivedMessage> factory)
        : base(factory)
    {
    }

    protected override void OnDataReceived(IExtendedReceivedMessage data)
    {
        base.OnDataReceived(data);
        if (null != data
            && ((IBasicData)data).IsValid)
        {
            DataReceived.Publish(data);
        }
    }
}
