using System;
using System.Threading;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS
{
    /// <summary>
    /// Base for data sent to a receiver: publishable, with the ID of the transaction that carries
    /// it and an optional handle that is signalled once it has been sent.
    /// </summary>
    public abstract class GNSSSendDataBase : PublishableBase, IGNSSSendData
    {
        public int TransactionID { get; set; }

        public EventWaitHandle WaitEvent { get; set; }

        protected GNSSSendDataBase()
        {
            TransactionID = (int)Transaction.TransactionID.Invalid;
        }

        /// <summary>
        /// Copies the transaction ID and time stamp; the wait handle belongs to one send and is not
        /// copied.
        /// </summary>
        protected GNSSSendDataBase(GNSSSendDataBase other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            TransactionID = other.TransactionID;
            Timestamp = other.Timestamp;
        }
    }
}
