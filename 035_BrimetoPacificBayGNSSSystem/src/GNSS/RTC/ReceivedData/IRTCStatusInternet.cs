using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Corrections;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusInternet : IRTCReceivedData
                                        , IPublishable
                                        , ICloneable
                                        , IEquatable<IRTCStatusInternet>
    {
        /// <summary>
        /// Which kind of server the internet link uses.
        /// </summary>
        InternetServerType ServerType { get; set; }
        
        bool IsConnected{ get; set; }
        
        /// <summary>
        /// Why the connection failed when IsConnected is false.
        /// </summary>
        InternetConnectionError ConnectionError { get; set; }

        /// <summary>
        /// The number of bytes received from the Internet connection.
        /// </summary>
        long BytesReceived { get; set; }

        /// <summary>
        /// The number of seconds the device has been connected to the Internet.
        /// </summary>
        long TimeConnected { get; set; }
        
        
    }
}
