using System;
using System.IO;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Replay
{
    public class ReplayConnection : StreamConnection
    {
        #region Properties

        private String ReplayFilePath { get; set; }
        /// <summary>
        /// Kept alongside base._settings so the typed FastReplay flag is reachable; both must
        /// always point at the same object.
        /// </summary>
        protected ReplayConnectionSettings _settings;

        public ReplayConnectionSettings Settings
        {
            get { return _settings; }
            // Goes through SetSettings so the base class sees the same object.
            set { SetSettings(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a replay connection, to be used later for opening.
        /// </summary>
        /// <param name="replayFilePath">Path to a replay file</param>
        public ReplayConnection(String replayFilePath)
            : base()  // Specifically does not set up a StreamConnection
        {
            // Throws ArgumentNullException for an empty string as well as null.
            if (string.IsNullOrEmpty(replayFilePath))
                throw new ArgumentNullException();

            // This constructor leaves _settings unset; the file is not opened until Open.
            ReplayFilePath = replayFilePath;
        }

        /// <summary>
        /// Creates a replay connection from a given stream
        /// </summary>
        /// <param name="stream">Stream. Must not be null.</param>
        public ReplayConnection(Stream stream) : base(stream)
        {
            _settings = new ReplayConnectionSettings(false);
            // The base class reads its own field, so both must be set to the same instance.
            base._settings = _settings;
            // Replay data is read only; nothing is ever written back to the source.
            CanSendData = false;
        }

        /// <summary>
        /// Creates a replay connection from a given stream
        /// </summary>
        /// <param name="stream">Stream. Must not be null.</param>
        /// <param name="transferOwnership">Takes ownership of the stream and disposes.</param>
        public ReplayConnection(Stream stream, bool transferOwnership) : base(stream, transferOwnership)
        {
            _settings = new ReplayConnectionSettings(false);
            base._settings = _settings;
            CanSendData = false;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Open replay file before continuing
        /// </summary>
        /// <returns>True if connection is open</returns>
        public override bool Open()
        {
            // A stream given to a constructor takes priority over a path, and a second Open does
            // not reopen the file once a stream exists.
            if (!string.IsNullOrEmpty(ReplayFilePath) && (Stream == null)) // only read a file if a stream was not provided
            {
                // FileMode.Open throws FileNotFoundException when the file is absent; no file is
                // ever created.
                FileStream input_stream = File.Open(ReplayFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Ownership passes to the base, which disposes the FileStream with the connection.
                SetStream(input_stream, true);
            }

            bool rval = base.Open();   // Open Stream

            // Set again after base.Open in case opening the stream turns sending back on.
            CanSendData = false;
            
            return rval;
        }

        /// <summary>
        /// Overrides must keep both fields pointing at the same settings object.
        /// </summary>
        protected virtual void SetSettings(ReplayConnectionSettings settings) 
        {
            _settings = settings;
            base._settings = settings;         
        }

        #endregion
    }
}
