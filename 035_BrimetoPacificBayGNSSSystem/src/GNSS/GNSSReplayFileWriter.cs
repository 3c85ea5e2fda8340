#region Includes

using System;
using System.IO;

using Brimeto.PacificBay.Core;
using System.Diagnostics;

#endregion

namespace Brimeto.PacificBay.GNSS.System.GNSS
{
    /// <summary>
    /// The GNSSReplayFileWriter class writes GNSS data to a data stream with embedded time stamps for each data chunk.
    /// The time stamp for a received data chunk will be the time elapsed since the first data chunk was written.
    /// </summary>
    public sealed class GNSSReplayFileWriter : IDisposable
    {
        #region Properties

        /// <summary>
        /// Null until the first Write. The timer starts on that write, so the first chunk is
        /// stamped 0 and later chunks carry the milliseconds elapsed since then.
        /// </summary>
        private Stopwatch ElapsedTimer { get; set; }

        /// <summary>
        /// The writer owns this stream in both constructors. Close and Dispose close it, even when
        /// the caller passed it in.
        /// </summary>
        public Stream BaseStream { get; private set; }

        #endregion

        #region Ctors/Dtor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">The filesystem location of the replay file to be created.</param>
        public GNSSReplayFileWriter(string path)
        {
            // FileMode.Create replaces any existing file at path and truncates it.
            BaseStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            ElapsedTimer = null;
        }

        public GNSSReplayFileWriter(Stream stream)
        {
            BaseStream = stream;
            ElapsedTimer = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Outputs the given data to the replay file along with a millisecond time stamp, relative to the first write, in a standard data chunk format.
        /// </summary>
        /// <param name="data">The GNSS data to write.</param>
        public void Write(byte[] data)
        {
            // Example: chunks written at t0, t0+250 ms and t0+1000 ms get stamps 0, 250 and 1000.
            long ms = 0;
            if (ElapsedTimer == null)
            {
                ElapsedTimer = new Stopwatch();
                ElapsedTimer.Start();
            }
            else
            {
                ms = ElapsedTimer.ElapsedMilliseconds;
            }

            // Chunk layout is a 2-byte length, then a 4-byte time stamp, then the payload. Both
            // header values are converted with ByteOrderType.LittleEndian before BitConverter turns them
            // into 2 and 4 bytes.
            UInt16 length = ByteOrdering.Convert((UInt16)data.Length, ByteOrderType.LittleEndian);
            UInt32 milliseconds = ByteOrdering.Convert((UInt32)ms, ByteOrderType.LittleEndian);

            byte[] temp = BitConverter.GetBytes(length);
            BaseStream.Write(temp, 0, temp.Length);
            temp = BitConverter.GetBytes(milliseconds);
            BaseStream.Write(temp, 0, temp.Length);

            BaseStream.Write(data, 0, (Int32)(UInt16)data.Length);
            // Each chunk is pushed to the stream as soon as it is written, not held until Close.
            BaseStream.Flush();
        }

        /// <summary>
        /// Closes the replay file.
        /// </summary>
        public void Close()
        {
            BaseStream.Close();
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Implementation of the <see cref="IDisposable"/> Dispose Method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Internal Dispose method which implements both IDisposable interface methods.
        /// </summary>
        /// <param name="disposing"> Will be true when called from <see cref="Dispose"/> otherwise this will be false.</param>
        private void Dispose( bool disposing )
        {
            // Clearing BaseStream makes a second Dispose do nothing. Write and Close must not be
            // called after Dispose.
            if ( disposing && BaseStream != null )
            {
                this.BaseStream.Dispose();
                this.BaseStream = null;
            }
        }

        #endregion
    }
}
