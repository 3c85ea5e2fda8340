using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.PacificBay.Connections.Replay
{
    /// <summary>
    /// Adds a new setting that can be used to decide how fast a replay file is open - either at real time, or as fast as possible
    /// </summary>
    public class ReplayConnectionSettings : ConnectionSettings
    {
        /// <summary>
        /// True replays as fast as possible; false replays at the recorded rate.
        /// </summary>
        public bool FastReplay { get; set; }

        public ReplayConnectionSettings(bool fastReplay) : base() { FastReplay = fastReplay; }
    }
}
