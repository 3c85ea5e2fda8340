namespace Brimeto.BRANELOR.PuckApp.UI.WinCommon
{
    using System;
    using System.Threading;

    using Brimeto.Logging;
    using Brimeto.PacificBay.Core;

    /// <summary>
    /// Listens on machine-wide named events so another running copy can ask this one to show its
    /// window or shut down.
    /// </summary>
    public class ClientEventListener
    {
        #region Constants
        /// <summary>
        /// These names are shared by every copy, so changing one breaks signalling between copies
        /// with different builds.
        /// </summary>
        private const string ShowWindowRequestedName = "6DEC21C4-D9D4-4329-8C46-E49556BF29A0";

        private const string ShutDownRequestedName = "8A1A0E55-3788-4397-869A-A351EE53E9B6";

        private const string ShowTheOtherInstanceRequestedName = "9D87CC52-41E2-4162-894D-E33285F98C4D";
        #endregion

        #region Events
        /// <summary>
        /// The show window requested.
        /// </summary>
        public ProtectedEventHandler ShowWindowRequested;

        /// <summary>
        /// The shut down requested.
        /// </summary>
        public ProtectedEventHandler ShutDownRequested;
        #endregion

        #region Fields
        /// <summary>
        /// The show window requested event.
        /// </summary>
        private WinDesk.Utilities.NamedEvent showWindowRequestedEvent;

        /// <summary>
        /// The show the other instance requested event.
        /// </summary>
        private WinDesk.Utilities.NamedEvent showTheOtherInstanceRequestedEvent;

        /// <summary>
        /// The close puck event.
        /// </summary>
        private WinDesk.Utilities.NamedEvent shutDownRequestedEvent;

        /// <summary>
        /// The end event listen.
        /// </summary>
        private bool endEventListen;
        #endregion

        #region Public methods
        /// <summary>
        /// Start to listen event from the other instance
        /// </summary>
        public void Start()
        {
            if (this.showWindowRequestedEvent == null) this.showWindowRequestedEvent = new WinDesk.Utilities.NamedEvent(ShowWindowRequestedName, true);

            if (this.showTheOtherInstanceRequestedEvent == null) this.showTheOtherInstanceRequestedEvent = new WinDesk.Utilities.NamedEvent(ShowTheOtherInstanceRequestedName, true);

            if (this.shutDownRequestedEvent == null) this.shutDownRequestedEvent = new WinDesk.Utilities.NamedEvent(ShutDownRequestedName, true);

            // Clear stale requests left set before this copy started. The trigger event is not
            // reset here.
            this.showWindowRequestedEvent.Reset();

            this.shutDownRequestedEvent.Reset();

            this.endEventListen = false;

            // Creates a event listener thread
            ThreadPool.QueueUserWorkItem(this.CallBackListen);
        }

        /// <summary>
        /// Stop recieve other instance request
        /// </summary>
        public void Stop()
        {
            // Set the stop flag first, then set each event, so a listener blocked in WaitOne
            // wakes, sees the flag and leaves the loop.
            this.endEventListen = true;

            if (this.showTheOtherInstanceRequestedEvent != null)
            {
                this.showTheOtherInstanceRequestedEvent.Set();
                this.showTheOtherInstanceRequestedEvent.Dispose();
                this.showTheOtherInstanceRequestedEvent = null;
            }

            if (this.showWindowRequestedEvent != null)
            {
                this.showWindowRequestedEvent.Set();
                this.showWindowRequestedEvent.Dispose();
                this.showWindowRequestedEvent = null;
            }

            if (this.shutDownRequestedEvent != null)
            {
                this.shutDownRequestedEvent.Set();
                this.shutDownRequestedEvent.Dispose();
                this.shutDownRequestedEvent = null;
            }
        }

        /// <summary>
        /// Send show request to other instance manually
        /// </summary>
        public void ShowTheOtherInstance()
        {
            try
            {
                // The request flag must be set before the trigger, because the listener checks the
                // flags only after the trigger wakes it.
                using (var eventToSet = new WinDesk.Utilities.NamedEvent(ShowWindowRequestedName, true))
                {
                    eventToSet.Set();
                }

                using (var eventToSet = new WinDesk.Utilities.NamedEvent(ShowTheOtherInstanceRequestedName, true))
                {
                    eventToSet.Set();
                }
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Shut down other instance manually
        /// </summary>
        public void ShutDownTheOtherInstance()
        {
            try
            {
                // Request the shut down
                using (var eventToSet = new WinDesk.Utilities.NamedEvent(ShutDownRequestedName, true))
                {
                    eventToSet.Set();
                }

                // Trigger the first step event
                using (var eventToSet = new WinDesk.Utilities.NamedEvent(ShowTheOtherInstanceRequestedName, true))
                {
                    eventToSet.Set();
                }
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The call back function for the event listener thread
        /// </summary>
        private void ListenEvent()
        {
            // Naming the pool thread helps identify it in logs. The name stays on the pool thread
            // after the listener returns.
            Thread.CurrentThread.Name = this.GetType().Name;

            Log.Instance(this).Info("Enter.");

            while (!this.endEventListen)
            {
                try
                {
                    Log.Instance(this).Info("Waiting event code.");

                    // Wait for name event 
                    if (this.showTheOtherInstanceRequestedEvent.WaitOne())
                    {
                        // Reset at once so the same trigger is handled only once. Signals that
                        // arrive during handling are merged into a single pass.
                        this.showTheOtherInstanceRequestedEvent.Reset();

                        Log.Instance(this).Info("Reveive first step event.");

                        // Stop sets the trigger only to wake this thread, so the loop leaves here
                        // without acting on the request flags.
                        if (this.endEventListen) break;

                        // Check weather need to shut down
                        if (this.shutDownRequestedEvent.WaitOne(0))
                        {
                            Log.Instance(this).Info("Reveive shut down event.");

                            ShutDownRequested.Publish();

                            // Reset the event to avoid other instance shut down
                            this.shutDownRequestedEvent.Reset();
                            // After a shut down request the show flag is not checked on this pass.
                            continue;
                        }

                        // Check weather need to restore
                        if (this.showWindowRequestedEvent.WaitOne(0))
                        {
                            Log.Instance(this).Info("Reveive show window event.");

                            ShowWindowRequested.Publish();
                            this.showWindowRequestedEvent.Reset();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors, such as waiting on an event already disposed by Stop, are only
                    // logged, and the loop then rechecks the stop flag.
                    Log.Instance(this).Debug(ex.Message, ex);
                }
            }

            Log.Instance(this).Info("Leave.");
        }

        /// <summary>
        /// The thread function for the event listener thread.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        private void CallBackListen(object state)
        {
            this.ListenEvent();
        }
        #endregion
    }
}
