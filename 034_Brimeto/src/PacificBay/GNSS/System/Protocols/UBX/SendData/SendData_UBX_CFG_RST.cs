/*
 * Builds an outgoing UBX frame with a constant payload of a 16-bit value followed by two single
 * bytes, written between Initialise and Complete. The constructor takes no arguments, so every
 * instance sends identical bytes.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
    internal sealed class SendData_UBX_CFG_RST : UBXSendDataBase
    {
        public SendData_UBX_CFG_RST()
            : base((UBXSendDataID)0x0604)
        {
        }

        protected override void BuildFrame(IUBXSendFrame frame)
        {
            frame.Initialise();

            FrameAccessor.Add(frame, (ushort)(0xffff));
            FrameAccessor.Add(frame, (byte)(0x02));
            FrameAccessor.Add(frame, (byte)(0x00));
            
            frame.Complete();
        }
    }
}
