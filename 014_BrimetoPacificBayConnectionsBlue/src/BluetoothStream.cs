namespace Brimeto.PacificBay.Connections.Bluetooth
{
    using System;
    using System.IO;

    using global::Android.Bluetooth;

    using Brimeto.Logging;

    /// <summary>
    /// Android ecosphere connection trasport
    /// </summary>
    public class BluetoothStream : Stream
    {
        /// <summary>
        /// These fields become null after Dispose; CanRead, CanWrite, Flush and Write then throw,
        /// while Read returns -1.
        /// </summary>
        private BluetoothSocket _socket;
        private Stream _input;
        private Stream _output;

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothStream"/> class.
        /// </summary>
        /// <param name="socket">The connected device socket.</param>
        public BluetoothStream(BluetoothSocket socket)
        {
            this._socket = socket;
            this._input = socket.InputStream;
            this._output = socket.OutputStream;
        }

        /// <summary>
        /// Cleans up the Bluetooth stream and closes the socket.
        /// </summary>
        /// <param name="disposing">Indicates if disposing managed and unmanaged.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Any exception while disposing is logged and swallowed, so Dispose never throws.
                base.Dispose(disposing);
                if (disposing)
                {
                    Stream tmpInput = this._input;
                    Stream tmpOutput = this._output;

                    this._input = null;
                    this._output = null;

                    if (null != tmpInput)
                    {
                        tmpInput.Dispose();
                        tmpInput = null;
                    }

                    if (null != tmpOutput)
                    {
                        tmpOutput.Dispose();
                        tmpOutput = null;
                    }

                    // Closing the socket comes after both streams are disposed.
                    var tmpSocket = this._socket;

                    this._socket = null;
                    if (null != tmpSocket)
                    {
                        tmpSocket.Close();
                        tmpSocket = null;
                        tmpInput = null;
                        tmpOutput = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can read.
        /// </summary>
        /// <value><c>true</c> if this instance can read; otherwise, <c>false</c>.</value>
        public override bool CanRead
        {
            get
            {
                return this._input.CanRead;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can seek.
        /// </summary>
        /// <value><c>true</c> if this instance can seek; otherwise, <c>false</c>.</value>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can write.
        /// </summary>
        /// <value><c>true</c> if this instance can write; otherwise, <c>false</c>.</value>
        public override bool CanWrite
        {
            get
            {
                return this._output.CanWrite;
            }
        }

        /// <summary>
        /// Flushes the streams.
        /// </summary>
        public override void Flush()
        {
            Log.Instance(this).Trace("Flushing bluetooth socket");
            this._input.Flush();
            this._output.Flush();
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        /// <exception cref="System.NotSupportedException">Always</exception>
        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        /// <exception cref="System.NotSupportedException">Always</exception>
        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer to read into.</param>
        /// <param name="offset">The offset to start at.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The number of bytes read.  Zero of no bytes read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                if (this._input == null)
                {
                    // Returns -1 after disposal, although the Stream contract treats 0 as the end
                    // of data.
                    return -1;
                }

                return this._input.Read(buffer, offset, count);
            }
            catch (Java.IO.IOException aex)
            {
                Log.Instance(this).Error(
                    $"Failed reading {count} bytes to buffer (offset by: {offset}) from bluetooth stream", aex);
                throw new IOException("Failed to read", aex);
            }
        }

        /// <summary>
        /// Moves the stream to the specified position.
        /// </summary>
        /// <param name="offset">The offset of the read position.</param>
        /// <param name="origin">The reference position to apply the offset to.</param>
        /// <exception cref="System.NotSupportedException">Always</exception>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the length.
        /// </summary>
        /// <param name="value">The value to set the length to.</param>
        /// <exception cref="System.NotSupportedException">Always</exception>
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer to write from.</param>
        /// <param name="offset">The offset to start at.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                this._output.Write(buffer, offset, count);
            }
            catch (Java.IO.IOException aex)
            {
                Log.Instance(this).Error($"Writing {count} bytes from buffer (offset by: {offset}) to bluetooth stream", aex);
                throw new IOException("Failed to write", aex);
            }
        }
    }
}
