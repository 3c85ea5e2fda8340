/*
 * Base class for every receiver command. Each subclass fixes its ReceiverCommand through the
 * protected constructor and supplies the body in WritePayload. ConstructFrame wraps the two in a
 * ChecksummedFrame by calling WriteHeader, WritePayload and then Complete, which is the order that
 * frame requires. ReadFrameCode reads the command back from byte 2 of a raw buffer.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

#region Internal Classes

internal abstract class CommandFrameBase : BasicSendDataBase, IFrameBuilder, IBasicSendData, IBasicData
{
#region Methods

    public CommandFrameBase() {
    }

    protected CommandFrameBase(ReceiverCommand command) {
        this.Code43 = command;
        this.Timestamp = new Timestamp();
    }

    protected CommandFrameBase(CommandFrameBase source)
        : base((BasicSendDataBase) source) {
        this.Code43 = source.Code43;
    }

    public override IFrameSendData ConstructFrame() {
        ChecksummedFrame info = new ChecksummedFrame(this.Code43);
        info.WriteHeader();
        this.WritePayload(info);
        info.Complete();
        return info;
    }

    /// <summary>
    /// The frame created is always a plain ChecksummedFrame, so the cast succeeds only when T is
    /// ChecksummedFrame itself and throws InvalidCastException for any subclass.
    /// </summary>
    public T ConstructFrame<T>() where T : ChecksummedFrame, new() {
        ChecksummedFrame info = new ChecksummedFrame(this.Code43);
        info.WriteHeader();
        this.WritePayload(info);
        info.Complete();
        return (T) info;
    }

    /// <summary>
    /// Needs at least four bytes. A shorter buffer returns command 0, a null buffer throws, and {2,
    /// 0, 5, 0} returns 5.
    /// </summary>
    public static ReceiverCommand ReadFrameCode(byte[] data) {
        byte code = 0;
        if (3 < data.Length) {
            code = data[2];
        }
        return (ReceiverCommand) code;
    }

    protected abstract void WritePayload(FrameWriter writer);

#endregion Methods

#region Properties

    public ReceiverCommand Code43 {
        get;
        private set;
    }

#endregion Properties
}

#endregion Internal Classes
