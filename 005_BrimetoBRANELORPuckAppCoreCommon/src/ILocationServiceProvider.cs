using System;
using Brimeto.PacificBay.Core;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common
{
    /// <summary>
    /// A provider interface containing properties and events related to location services.
    /// </summary>
    public interface ILocationServiceProvider
    {
        /// <summary>
        /// Starts this LocationManager, providing positions based on the most recent engine state.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this LocationManager, discarding all positions.
        /// </summary>
        void Stop();

        #region ---------- Events ----------

        /// <summary>
        /// Connected and Disconnected carry no data, and IsConnected gives the current state.
        /// </summary>
        event Action Connected;

        event Action Disconnected;

        event Action<WeekTime> WeekTimeChanged;

        /// <summary>
        /// Each change event has a matching property that holds the latest value.
        /// </summary>
        event Action<PositionSolution> PositionChanged;

        event Action<TrackingState> TrackingStateChanged;

        #endregion

        #region ---------- Properties ----------

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Method_Summary.tnd" />
        bool IsConnected { get; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.GNSSDirect" path="Brimeto.GNSSDirect_Method_Summary.tnd" /></summary>
        ReceiverDetails Details { get; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.GNSSDirect" path="Brimeto.GNSSDirect_Method_Summary.tnd" /></summary>
        HardwareStatus HardwareStatus { get; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.GNSSDirect" path="Brimeto.GNSSDirect_Method_Summary.tnd" /></summary>
        WeekTime WeekTime { get; }

        /// <summary>
        /// The property holding the latest value reported by TrackingStateChanged.
        /// </summary>
        TrackingState TrackingState { get; }

        /// <summary> <inheritdoc AssemblyId="Brimeto.GNSSDirect" path="Brimeto.GNSSDirect_Method_Summary.tnd" /></summary>
        PositionSolution PositionSolution { get; }

        #endregion
    }
}
