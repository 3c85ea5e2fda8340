/*
 * Names the requests that can be sent, with None as default.
 */
namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    public enum GNSSRequestID
    {
        None,
        ResetReceiver,
        PowerDown,
        SoftwareVersionRequest,
        UserOptionsRequest
    }
}
