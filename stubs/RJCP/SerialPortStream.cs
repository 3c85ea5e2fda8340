// Small replacement for RJCP.IO.Ports' SerialPortStream (not served by any registry), written
// from this program's calls (025's SerialPortStreamConnection and SerialConnectionFactory, 021's
// InternalGNSSConnectionFactory): a Stream over a serial port that hands every call on to
// System.IO.Ports.SerialPort.
using System;
using System.IO;

namespace RJCP.IO.Ports
{
	/// <summary>
	/// A serial port that is itself a <see cref="Stream"/>. Line settings may be set before or after
	/// <see cref="Open"/>.
	/// </summary>
	public class SerialPortStream : Stream
	{
		private readonly System.IO.Ports.SerialPort _port;

		public SerialPortStream(string port, int baud)
		{
			_port = new System.IO.Ports.SerialPort(port, baud);
			_port.ErrorReceived += (sender, e) =>
				ErrorReceived?.Invoke(this, new SerialErrorReceivedEventArgs((SerialError)(int)e.EventType));
		}

		public event EventHandler<SerialErrorReceivedEventArgs> ErrorReceived;

		public bool IsOpen => _port.IsOpen;

		public int BaudRate
		{
			get => _port.BaudRate;
			set => _port.BaudRate = value;
		}

		public Parity Parity
		{
			get => (Parity)(int)_port.Parity;
			set => _port.Parity = (System.IO.Ports.Parity)(int)value;
		}

		public int DataBits
		{
			get => _port.DataBits;
			set => _port.DataBits = value;
		}

		public StopBits StopBits
		{
			get => (StopBits)(int)_port.StopBits;
			set => _port.StopBits = (System.IO.Ports.StopBits)(int)value;
		}

		public bool DtrEnable
		{
			get => _port.DtrEnable;
			set => _port.DtrEnable = value;
		}

		public bool RtsEnable
		{
			get => _port.RtsEnable;
			set => _port.RtsEnable = value;
		}

		public int ReadBufferSize
		{
			get => _port.ReadBufferSize;
			set => _port.ReadBufferSize = value;
		}

		public int WriteBufferSize
		{
			get => _port.WriteBufferSize;
			set => _port.WriteBufferSize = value;
		}

		public override int ReadTimeout
		{
			get => _port.ReadTimeout;
			set => _port.ReadTimeout = value;
		}

		public override int WriteTimeout
		{
			get => _port.WriteTimeout;
			set => _port.WriteTimeout = value;
		}

		public override bool CanRead => _port.IsOpen;
		public override bool CanWrite => _port.IsOpen;
		public override bool CanSeek => false;
		public override bool CanTimeout => true;

		public override long Length => throw new NotSupportedException();

		public override long Position
		{
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public void Open()
		{
			_port.Open();
		}

		public void DiscardInBuffer()
		{
			_port.DiscardInBuffer();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _port.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_port.Write(buffer, offset, count);
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Closing the stream closes the port; the port may be opened again.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _port.IsOpen)
				_port.Close();
			base.Dispose(disposing);
		}
	}
}
