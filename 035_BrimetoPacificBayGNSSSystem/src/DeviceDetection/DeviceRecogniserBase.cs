/*
 * Supplies shared plumbing for device recognisers: a connection set through SetConnection, a
 * minimum attempt time, one-time event wiring and guarded send helpers. OnInstalled hooks
 * OnBasicDataReceived to every converter in InputConverters, so incoming basic data reaches the
 * derived handler. Derived classes also supply OnStart and the two result events, and answer the
 * device through the SendData overloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.Logging;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    public abstract class DeviceRecogniserBase : IDeviceRecogniser
    {
        #region Properties
        public String Description{ get; protected set; }

        public IConnection Connection{ get; protected set; }

        /// <summary>
        /// Defaults to 1000 in the constructor. Derived classes can change it through the protected
        /// setter.
        /// </summary>
        public int MinAttemptTimeMS{get; protected set;}
        #endregion

        public DeviceRecogniserBase()
        {
            MinAttemptTimeMS = 1000;
        }

        public virtual void SetConnection(IConnection connection)
        {
            Connection = connection;
        }

        /// <summary>
        /// Guards OnInstalled so the converter handlers are attached only once. A second attach
        /// would deliver each packet to OnBasicDataReceived twice.
        /// </summary>
        private bool IsInstalled = false;

        public virtual void OnInstalled()
        {
            // Device recognisers may be installed multiple times for a given detector.
            if (IsInstalled) { return; }

            // Each device recogniser must only be installed once.
            IsInstalled = true;

            // InputConverters is read here, so a derived class must have its converters available
            // when OnInstalled runs, not only after OnStart.
            SubscribeToEvents();
        }

        public abstract void OnStart();

        public virtual void OnStop()
        {

        }

        public virtual void OnUnknownDataReceived(int value)
        {

        }

        #region Events
        public abstract event ProtectedEventHandler<IDeviceInfo> Recognised;
        public abstract event ProtectedEventHandler<IDeviceInfo> NotSupported;
        #endregion

        #region SubscribeToEvents
        protected virtual void SubscribeToEvents()
        {
            // Listen to the Basic Data events.
            foreach (IBasicInputConverter conv in InputConverters)
            {
                conv.BasicDataReceived += OnBasicDataReceived;
            }
        }
        #endregion

        #region UnsubscribeFromEvents
        /// <summary>
        /// Detaches exactly the handlers that SubscribeToEvents attached. It does not reset
        /// IsInstalled, so a later OnInstalled call will not attach them again.
        /// </summary>
        protected virtual void UnsubscribeFromEvents()
        {
            // Stop listening to the Basic Data events.
            foreach (IBasicInputConverter conv in InputConverters)
            {
                conv.BasicDataReceived -= OnBasicDataReceived;
            }
        }
        #endregion

        #region InputConverters
        public abstract ReadOnlyCollection<IBasicInputConverter> InputConverters { get; }
        #endregion

        #region SendData
        #region SendData(Transaction transaction)
        protected void SendData(Transaction transaction)
        {
            if (transaction == null) { return; }

            // Reading Connection once into a local keeps the open check and the send on the same
            // object, even if SetConnection swaps the connection in between.
            IConnection conn = this.Connection;
            if (conn == null || !conn.IsOpen) { return; }

            conn.SendData(transaction);
        }
        #endregion

        #region SendData(EventWaitHandle waitEvent, Transaction transaction)
        /// <summary>
        /// When nothing can be sent, the handle is set here at once so a thread waiting on it is
        /// not left blocked. Otherwise the handle is passed to the connection along with the
        /// transaction. A null handle returns without sending anything.
        /// </summary>
        protected void SendData(EventWaitHandle waitEvent, Transaction transaction)
        {
            if (waitEvent == null) { return; }

            if (transaction == null)
            {
                waitEvent.Set();
                return;
            }

            IConnection conn = this.Connection;
            if (conn == null || !conn.IsOpen)
            {
                waitEvent.Set();
                return;
            }

            conn.SendData(waitEvent, transaction);
        }
        #endregion

        #region SendData(IBasicSendData sendData)
        /// <summary>
        /// Builds a frame from the send data and sends its Store. There is no null check on
        /// sendData, so a null argument throws at ConstructFrame once the connection is open.
        /// </summary>
        protected void SendData(IBasicSendData sendData)
        {
            IConnection conn = this.Connection;
            if (conn == null || !conn.IsOpen) { return; }

            IFrameSendData frameSendData = sendData.ConstructFrame();
            conn.SendData(frameSendData.Store);
        }
        #endregion

        #region SendData(EventWaitHandle waitEvent, IBasicSendData sendData)
        /// <summary>
        /// Follows the same rule of setting the handle on skip as the transaction overload, and
        /// builds the frame only after the connection is known to be open.
        /// </summary>
        protected void SendData(EventWaitHandle waitEvent, IBasicSendData sendData)
        {
            if (waitEvent == null) { return; }

            if (sendData == null)
            {
                waitEvent.Set();
                return;
            }

            IConnection conn = this.Connection;
            if (conn == null || !conn.IsOpen)
            {
                waitEvent.Set();
                return;
            }

            IFrameSendData frameSendData = sendData.ConstructFrame();
            conn.SendData(waitEvent, frameSendData.Store);
        }
        #endregion
        #endregion

        #region Handlers
        #region OnBasicDataReceived
        protected abstract void OnBasicDataReceived(IBasicReceivedData data);
        #endregion
        #endregion

        #region State
        private enum State
        {
            None,
            Recognised,
            Unrecognised,
            Unsupported
        }
        #endregion
    }
}
