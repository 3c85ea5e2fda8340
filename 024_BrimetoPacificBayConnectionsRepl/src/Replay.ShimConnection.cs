/*
 * Stands in as an IConnection whose event accessors discard every handler and whose Close does
 * nothing, while each other property and method throws NotImplementedException. Code holding one
 * can subscribe, unsubscribe and close it without error. Any status query, Open, data send,
 * suspend, resume, rewind, settings or work queue access raises an exception, so it has to be
 * swapped for a real connection before use.
 */
using System;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Replay
{
    /// <summary>
    /// ShimConnection used to open a replay connection for the replay connection factory.  This will need to be changed to a replay connection once the file is open.
    /// </summary>
    public class ShimConnection : IConnection
    {
        public bool CanSendData
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Close returns with no side effects, so shutdown code that closes every connection can
        /// include this one without failing.
        /// </summary>
        public void Close()
        {
           
        }

        #region Events don't do anything

        /// <summary>
        /// The empty add and remove accessors drop handlers: subscribing succeeds, but Opened, like
        /// the other events below, is never raised, and removing a handler that was never added is
        /// harmless.
        /// </summary>
        public event ProtectedEventHandler Opened
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler Closed
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler<ConnectionStatus> StatusChanged
        {
            add { }
            remove { }
        }


        public event ProtectedEventHandler<int> TransactionCompleted
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler<int> TransactionFailed
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler<byte[]> DataBufferReceived
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler<byte> DataReceived
        {
            add { }
            remove { }
        }

        public event ProtectedEventHandler<bool> EndOfConnection
        {
            add { }
            remove { }
        }

        #endregion

        public EventWaitHandle EndOfConnectionEvent
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// IsOpen throws instead of reporting false, so polling the open state of this object
        /// fails.
        /// </summary>
        public bool IsOpen
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsSuspended
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsEndOfConnection
        {
            get { throw new NotImplementedException(); }
        }

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Opening throws rather than returning false, so a caller that treats false as a failed
        /// open gets an exception instead.
        /// </summary>
        public bool Open()
        {
            throw new NotImplementedException();
        }

        public void Resume()
        {
            throw new NotImplementedException();
        }

        public void Rewind()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All four SendData overloads throw whatever their arguments are, including null data or a
        /// null transaction.
        /// </summary>
        public bool SendData(System.Threading.EventWaitHandle waitEvent, Transaction transaction)
        {
            throw new NotImplementedException();
        }

        public bool SendData(System.Threading.EventWaitHandle waitEvent, byte[] data)
        {
            throw new NotImplementedException();
        }

        public bool SendData(Transaction transaction)
        {
            throw new NotImplementedException();
        }

        public bool SendData(byte[] data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both reading and assigning Settings throw, so settings cannot be read from or applied to
        /// this object.
        /// </summary>
        public ConnectionSettings Settings
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void Suspend()
        {
            throw new NotImplementedException();
        }

        public IWorkQueue WorkQueue
        {
            get { throw new NotImplementedException(); }
        }
    }
}
