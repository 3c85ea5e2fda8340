/*
 * Hands the factory to the base converter; each non-null, valid item passed to OnDataReceived is
 * then published on UBXDataReceived, after the base handling has run.
 */
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Core;


namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    internal sealed class UBXInputConverter : BasicInputConverter<UBXReceivedFrame, IUBXReceivedData>
    {
        public event ProtectedEventHandler<IUBXReceivedData> UBXDataReceived;

        public UBXInputConverter(IBasicReceivedDataFactory<UBXReceivedFrame, IUBXReceivedData> basicFactory) : base(basicFactory)
        {
        }

        protected override void OnDataReceived(IUBXReceivedData data)
        {
            // Base handling runs first and for every item, null or invalid included, so only the
            // event below is filtered.
            base.OnDataReceived(data);

            if(data != null && data.IsValid)
            {
                if(data != null)
                  UBXDataReceived.Publish(data);
            }
        }
    }
}
