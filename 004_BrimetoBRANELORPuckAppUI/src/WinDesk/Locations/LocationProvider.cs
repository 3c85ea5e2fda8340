/*
 * Forwards GNSS position solutions from a receiver workflow to a location service driver. The
 * constructor subscribes to the workflow's initialized and disconnect events. On initialization
 * over a connection that is not serial, network or internal, the engine's position event is
 * hooked, and each solution is converted and pushed to a driver that is opened on first use.
 * Disconnect only unhooks the engine event and leaves the driver open, while Dispose also closes
 * the driver and detaches from the workflow.
 */
namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Locations
{
    using System;
    using Brimeto.GNSSDirect;
    using Brimeto.LocationService.WinDesk;
    using Brimeto.Logging;
    using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
    using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
    using Brimeto.PacificBay.Connections.Core;
    using Brimeto.PacificBay.GNSS.Core.Data;

    public class LocationProvider
    {
        /// <summary>
        /// The receiver workflow.
        /// </summary>
        private ReceiverWorkflow receiverWorkflow;

        /// <summary>
        /// The location service.
        /// </summary>
        private LocationServiceDriver locationService;

        /// <summary>
        /// The is position sent.
        /// </summary>
        private bool isPositionSent;

        /// <summary>
        /// Gets or sets the receiver workflow.
        /// </summary>
        private ReceiverWorkflow ReceiverWorkflow
        {
            get => this.receiverWorkflow;
            set => this.receiverWorkflow = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationProvider"/> class.
        /// </summary>
        /// <param name="receiverWorkflow">
        /// The receiver workflow.
        /// </param>
        public LocationProvider(ReceiverWorkflow receiverWorkflow)
        {
            // The argument must not be null, because its events are subscribed straight away on
            // the next two lines.
            this.ReceiverWorkflow = receiverWorkflow;
            this.ReceiverWorkflow.ReceiverInitialized += this.ReceiverWorkflow_ReceiverInitialized;
            this.ReceiverWorkflow.ReceiverDisconnect += this.ReceiverWorkflow_ReceiverDisconnect;
        }

        #region Private Methods

        /// <summary>
        /// Send position data to the location service.
        /// </summary>
        /// <param name="gnssPositionSolution">
        /// The gps solution.
        /// </param>
        private void SendGNSSPositionToLocationService(PositionSolution gnssPositionSolution)
        {
            try
            {
                // The driver is created on the first position. If Open fails, it is disposed and
                // cleared, so this solution is dropped and the next solution tries to open it
                // again.
                if (this.locationService == null)
                {
                    this.locationService = new LocationServiceDriver();
                    if (!this.locationService.Open())
                    {
                        this.locationService.Dispose();
                        this.locationService = null;

                        return;
                    }
                }

                var weekTime = gnssPositionSolution.WeekTime;
                var position3D = gnssPositionSolution.Position;
                var dopInfo = gnssPositionSolution.DOPInfo;

                var gnssDopInfo = new Brimeto.LocationService.WinDesk.DOPInfo(dopInfo.PDOP, dopInfo.HDOP, dopInfo.VDOP);
                var gnssPosition = new Position(position3D.Latitude, position3D.Longitude, position3D.Altitude);
                // The GPS week, milliseconds into the week and UTC offset in seconds become a UTC
                // time stamp; heading, horizontal speed and horizontal accuracy are taken from the
                // solution as they are.
                var gnssPositionSolutionLocationServiceType = new LocationServicePosition(GPSDateTime.FromGPS((ushort)weekTime.Week, (uint)weekTime.TimeOfWeekMS, (ushort)weekTime.UTCOffsetSecs).ToUTC(), gnssPosition, gnssDopInfo, gnssPositionSolution.Heading.Unlocked, gnssPositionSolution.Velocity2D.Horizontal, gnssPositionSolution.CEA.Horizontal);

                this.locationService.NewPosition(gnssPositionSolutionLocationServiceType);
            }
            catch (Exception ex)
            {
                // Any failure, in opening, converting or sending, is logged, and only this
                // solution is lost; the driver is left as it is.
                Log.Instance(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// The register event;
        /// </summary>
        private void RegisterEvent()
        {
            // The flag shows the handler is already attached; returning here keeps it from being
            // added twice, which would send each position twice.
            if (this.isPositionSent)
            {
                return;
            }

            // Register to receive Position
            var gnssEngine = this.ReceiverWorkflow.GNSSEngine;

            // With no engine yet, the flag stays false, so a later initialized event can still
            // attach the handler.
            if (gnssEngine == null)
            {
                return;
            }

            gnssEngine.PositionSolutionReceived += this.GnssEngine_PositionSolutionReceived;

            this.isPositionSent = true;
        }

        /// <summary>
        /// The un register events.
        /// </summary>
        private void UnRegisterEvents()
        {
            if (!this.isPositionSent)
            {
                return;
            }

            // Unregister from receiving Position
            var gnssEngine = this.ReceiverWorkflow.GNSSEngine;

            if (gnssEngine == null)
            {
                return;
            }

            // Removes the same method group that RegisterEvent added, so the engine stops calling
            // this instance.
            gnssEngine.PositionSolutionReceived -= this.GnssEngine_PositionSolutionReceived;

            this.isPositionSent = false;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Only managed cleanup exists, so a call with false does nothing.
            if (disposing)
            {
                if (this.ReceiverWorkflow != null)
                {
                    // This must run before the workflow is cleared, because UnRegisterEvents reads
                    // the engine through ReceiverWorkflow.
                    this.UnInitialize();
                    this.ReceiverWorkflow.ReceiverInitialized -= this.ReceiverWorkflow_ReceiverInitialized;
                    this.ReceiverWorkflow.ReceiverDisconnect -= this.ReceiverWorkflow_ReceiverDisconnect;
                    // Clearing the workflow makes a second Dispose call skip all cleanup.
                    this.ReceiverWorkflow = null;
                }
            }
        }

        /// <summary>
        ///  Un initializes the location service.
        /// </summary>
        private void UnInitialize()
        {
            // The engine handler is removed first, so no new position can reopen the driver while
            // it is being closed.
            this.UnRegisterEvents();

            // close the location service.
            if (this.locationService == null)
            {
                return;
            }

            // Close is called before Dispose, and the field is then cleared, so a later position
            // would create and open a new driver.
            this.locationService.Close();
            this.locationService.Dispose();
            this.locationService = null;
        }

        private void ReceiverWorkflow_ReceiverInitialized(ReceiverWorkflow sender, BasicWorkflowEventArgs e)
        {
            // Positions are forwarded only for connection types other than Serial, Network and
            // Internal; for example, a Serial connection never attaches the handler.
            if (e.ConnectionInfo.ConnectionType != ConnectionType.Serial && e.ConnectionInfo.ConnectionType
                != ConnectionType.Network && e.ConnectionInfo.ConnectionType != ConnectionType.Internal)
            {
                this.RegisterEvent();
            }
        }

        private void ReceiverWorkflow_ReceiverDisconnect(ReceiverWorkflow sender, DisconnectedWorkflowEventArgs e)
        {
            // Only the engine handler is removed; the driver stays open and is reused when a later
            // connection registers again.
            this.UnRegisterEvents();
        }

        private void GnssEngine_PositionSolutionReceived(PositionSolution gnssPositionSolution)
        {
            // Each solution is forwarded at once, with no queue or filtering.
            this.SendGNSSPositionToLocationService(gnssPositionSolution);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
