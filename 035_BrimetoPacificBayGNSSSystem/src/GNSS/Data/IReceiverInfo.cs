/*
 * Extends the device identity with a 16-bit ReceiverID and keeps it cloneable.
 */
using System;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    public interface IReceiverInfo : IDeviceInfo
                                   , ICloneable
    {
        #region ReceiverID
        ushort ReceiverID { get; set; }
        #endregion
    }
}
