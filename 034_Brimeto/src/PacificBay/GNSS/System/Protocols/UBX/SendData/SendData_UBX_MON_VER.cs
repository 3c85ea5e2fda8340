/*
 * Builds an outgoing UBX frame with no payload. BuildFrame calls Initialise and then Complete with
 * nothing added between them, so the frame carries only the ID given to the base constructor.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
    internal sealed class SendData_UBX_MON_VER : UBXSendDataBase
    {
        public SendData_UBX_MON_VER()
            : base((UBXSendDataID)0x0A04)
        {
        }

        protected override void BuildFrame(IUBXSendFrame frame)
        {
            frame.Initialise();
            frame.Complete();
        }
    }
}
