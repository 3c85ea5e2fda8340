using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;

/// <summary>
/// Turns each received DCOL frame into its message by the frame type. The records wrapped in
/// type 64 frames are rebuilt by a <see cref="FrameParser"/>, one message per record; the parts of
/// type 87 frames are joined by a <see cref="FrameReassembler"/>; a type with no message class of
/// its own (acknowledgements among them) gives a <see cref="ReceivedFrameProcessor"/>. Only valid
/// messages are published.
/// </summary>
internal sealed class ConverterContext : BasicReceivedDataFactoryBase<DcolFrame, IReceivedMessage>
{
    private FrameParser parser = new FrameParser();
    private FrameReassembler reassembler = new FrameReassembler();

    public override event ProtectedEventHandler<IReceivedMessage> DataReceived;

    public override void OnDataReceived(DcolFrame frame)
    {
        try
        {
            switch ((FrameType)frame.ID)
            {
                case FrameType.RTKStatus:
                    if (parser.ReadHeader(frame))
                    {
                        ICapabilityReceivedMessage record;
                        while ((record = parser.TryBuildFrame()) != null)
                            Publish(record);
                    }
                    break;
                case FrameType.GNSSPositionInformation:
                    Publish(reassembler.ReadFrame(frame));
                    break;
                case FrameType.Ascii:
                    Publish(new AsciiFrame(frame));
                    break;
                case FrameType.Status:
                    Publish(new StatusFrame(frame));
                    break;
                case FrameType.GNSSReceiverHealthStatus2:
                    Publish(new FrameDecoder(frame));
                    break;
                case FrameType.StatusReport:
                    Publish(new StatusReport(frame));
                    break;
                case FrameType.ReceiverInformation:
                    Publish(new FrameParser2(frame));
                    break;
                case FrameType.Text:
                    Publish(new TextMessage(frame));
                    break;
                case FrameType.ExtendedStatus:
                    Publish(new StatusFrame2(frame));
                    break;
                case FrameType.ReceiverConfiguration:
                    Publish(new RecordMessage(frame));
                    break;
                case FrameType.Settings:
                    Publish(new SettingsMessage(frame));
                    break;
                default:
                    Publish(new ReceivedFrameProcessor(frame));
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance<ConverterContext>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Drops any record or part sequence in progress.
    /// </summary>
    public override void Reset()
    {
        parser = new FrameParser();
        reassembler = new FrameReassembler();
    }

    private void Publish(IReceivedMessage message)
    {
        if (message != null && message.IsValid)
            DataReceived.Publish(message);
    }
}
