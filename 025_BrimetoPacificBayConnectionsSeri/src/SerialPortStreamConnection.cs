using System;
using System.IO;
using SerialPort = RJCP.IO.Ports.SerialPortStream;
using StopBits = RJCP.IO.Ports.StopBits;
using SerialError = RJCP.IO.Ports.SerialError;
using Parity = RJCP.IO.Ports.Parity;
using SerialErrorReceivedEventArgs = RJCP.IO.Ports.SerialErrorReceivedEventArgs;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Serial
{
	/// <summary>
	/// A connection to a <see cref="SerialPort" /> gnss receiver. This is the properly
	/// created using a <see cref="SerialConnectionFactory"/>, <see cref="IConnection.Create(Uri)">Create(connectionUri)</see> is called
	/// with a connection Uri defining the port and connection settings. 
	/// It may be registered with a <see cref="ConnectionFactory"/>.
	/// <para>
	/// Example Ids: ser:///portid:COM6/:?baudrate=115200+parity=None        ser://COM6/?baudrate=115200+parity=None
	/// </para>
	/// Mobile platform example Id: ser:///portid:/Device/Port1:?baudrate=115200+parity=None
	/// </summary>
	public class SerialPortStreamConnection : StreamConnection
	{
		#region Protected fields

		/// <summary>
		/// The serial port stream connection settings.
		/// </summary>
		protected new SerialPortStreamConnectionSettings _settings;

		#endregion

		#region Public properties

		/// <summary>
		/// The connection settings.
		/// </summary>
		public new SerialPortStreamConnectionSettings Settings
		{
			get { return _settings; }
			set { SetSettings(value); }
		}

		/// <summary>
		/// The serial port.
		/// </summary>
		public SerialPort SerialPortStream { get; protected set; }

		#endregion

		#region Constructor, etc.

		#region Public methods

		/// <summary>
		/// The Connection Constructor takes all the properties for the resource
		/// </summary>
		/// <param name="serialPortStream">An existing <see cref="SerialPort" />.</param>
		/// <param name="settings">The <see cref="SerialPortStreamConnectionSettings" />.</param>
		public SerialPortStreamConnection(SerialPort serialPortStream, SerialPortStreamConnectionSettings settings)
		{
			// Only a null port is rejected; a null settings argument fails when BaudRate is read
			// below.
			if (serialPortStream == null)
				throw new ArgumentNullException();
			// Line settings are applied to a closed port, so an open one is closed first.
			if (serialPortStream.IsOpen)
				serialPortStream.Close();

			serialPortStream.ReadBufferSize = 1024 * 2;
			serialPortStream.WriteBufferSize = 1024 * 2;
			// Reads never time out at the port level; idle detection is left to StreamConnection.
			serialPortStream.ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout; // Read timeout managed by StreamConnection
			serialPortStream.WriteTimeout = 1000;

			serialPortStream.BaudRate = settings.BaudRate;
			serialPortStream.Parity = settings.Parity;
			serialPortStream.DataBits = 8;
			serialPortStream.StopBits = StopBits.One;
			// DTR and RTS are both raised, since some receivers only transmit while they are
			// asserted.
			serialPortStream.DtrEnable = serialPortStream.RtsEnable = true;

			SerialPortStream = serialPortStream;
			// Frame errors from this port drive the baud rate search in OnErrorReceived.
			serialPortStream.ErrorReceived += new EventHandler<SerialErrorReceivedEventArgs>(OnErrorReceived);

			_settings = settings;
			// Both settings fields must point at the same object, because StreamConnection reads
			// its own copy.
			base._settings = _settings;

			PerformingAutoConnectionSettings = false;
			Log.Instance<SerialPortStreamConnection>(this).DebugFormat("Initial connection settings, BaudRate: {0}, Parity: {1}, Timeout: {2}ms", Settings.BaudRate, Settings.Parity.ToString(), Settings.IdleTimeout);
		}

		/// <summary>
		/// The "Destructor"
		/// </summary>
		~SerialPortStreamConnection()
		{
			// Only the base stream is closed here; the SerialPortStream is handed to the base as
			// the stream itself, and the error handler is never detached.
			CloseStreamConnection();
		}

		/// <see cref="Core.IConnection.Open" />
		public override bool Open()
		{
			var serialPortStream = SerialPortStream;
			if (!serialPortStream.IsOpen)
				serialPortStream.Open();

			if (serialPortStream.IsOpen)
			{
				// The SerialPortStream is itself a Stream, so it is passed directly rather than
				// through a BaseStream.
				SetStream(serialPortStream, true);
				if (base.Open())
					return true;
			}

			return false;
		}

		/// <see cref="Core.IConnection.Close" />
		public override void Close()
		{
			CloseStreamConnection();
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// The error received method.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnErrorReceived(object sender, SerialErrorReceivedEventArgs args)
		{
			var errorAsEnum = args.EventType;
			switch (errorAsEnum)
			{
				// Only framing errors are acted on; other line errors are ignored.
				case SerialError.Frame:
					// When connection settings are wrong a frame error is received, we can change the connection settings to see if that cures the problem
					// When we are doing this the reception of the frame error is suppressed
					PerformAutoConnectionSettingsDetection();
					break;
			}
		}

		/// <summary>
		/// Set the connection settings.
		/// </summary>
		/// <param name="settings">The <see cref="SerialPortStreamConnectionSettings" />.</param>
		protected virtual void SetSettings(SerialPortStreamConnectionSettings settings)
		{
			var serialPortStream = SerialPortStream;
			// New settings are applied to the port whether it is open or closed.
			if (serialPortStream != null)
			{
				serialPortStream.BaudRate = settings.BaudRate;
				serialPortStream.Parity = settings.Parity;
				serialPortStream.DataBits = 8;
				serialPortStream.StopBits = StopBits.One;
				serialPortStream.DtrEnable = serialPortStream.RtsEnable = true;
				// Bytes received at the old baud rate are dropped so they are not parsed at the
				// new one.
				if (serialPortStream.IsOpen)
					serialPortStream.DiscardInBuffer();
			}

			_settings = settings;
			base._settings = settings;
		}

		#endregion

		#endregion

		#region Auto detect connection settings

		/// <summary>
		/// Whether the connection is busy performing automatic connection detection.
		/// </summary>
		private bool PerformingAutoConnectionSettings { get; set; }

		/// <summary>
		/// Perform automatic serial port connection settings detection.
		/// </summary>
		/// <returns>True if an additional connection setting is being tried, false otherwise.</returns>
		private bool PerformAutoConnectionSettingsDetection()
		{
			// The first frame error of a cycle restarts the list and pauses sending until the line
			// settings are found.
			if (!PerformingAutoConnectionSettings)
			{
				Log.Instance<SerialPortStreamConnection>(this).DebugFormat("Assuming wrong connection settings, BaudRate: {0}, Parity: {1}, attempting to auto detect connection settings", Settings.BaudRate, Settings.Parity.ToString());
				_autoConnectionSettingsIndex = -1;
				PerformingAutoConnectionSettings = true;
				PauseSending = true;
			}
			var changedConnectionSettings = ChangeToNextAutoConnectionSettings();
			if (!changedConnectionSettings)
				return false;

			return true;
		}

		/// <summary>
		/// Change to next auto connection settings index, if all the connection settings have been performed 
		/// </summary>
		/// <returns>True if the connection settings are changed, false settings could not be selected.</returns>
		private bool ChangeToNextAutoConnectionSettings()
		{
			var changedConnectionSettings = false;
			var doAutoConnectionSettings = true;
			while (doAutoConnectionSettings)
			{
				_autoConnectionSettingsIndex++;
				// When the list runs out the cycle ends with PauseSending still set; the next
				// frame error starts over from the beginning.
				if (_autoConnectionSettingsIndex >= _autoConnectionSettings.Length)
				{
					Log.Instance<SerialPortStreamConnection>(this).Debug("Exhausted auto connection settings list, auto connection failed");
					_autoConnectionSettingsIndex = 0;
					PerformingAutoConnectionSettings = false;
					doAutoConnectionSettings = false;
				}
				else
				{
					var nextAutoConnectionSettings = _autoConnectionSettings[_autoConnectionSettingsIndex];
					Log.Instance<SerialPortStreamConnection>(this).DebugFormat("Selecting auto connection settings, BaudRate: {0}, Parity: {1}...", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
					// A candidate equal to the current settings is skipped, so a port at 38400
					// goes straight to 9600 and then ends the cycle.
					if (nextAutoConnectionSettings.BaudRate != Settings.BaudRate || nextAutoConnectionSettings.Parity != Settings.Parity)
					{
						Log.Instance<SerialPortStreamConnection>(this).DebugFormat("Selected auto connection settings, BaudRate: {0}, Parity: {1}, are different from current settings, will use these settings", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
						// The current IdleTimeout is kept; the zero in the candidate list is never
						// applied.
						SetSettings(new SerialPortStreamConnectionSettings(nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity, Settings.IdleTimeout));
						changedConnectionSettings = true;
						doAutoConnectionSettings = false;
					}
					else
						Log.Instance<SerialPortStreamConnection>(this).DebugFormat("Selected auto connection settings, BaudRate: {0}, Parity: {1}, are the same as the current settings, these are rejected, making another selection...", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
				}
			}

			return changedConnectionSettings;
		}

		/// <summary>
		/// The index of the current position in the auto connection settings array.
		/// </summary>
		private int _autoConnectionSettingsIndex = -1;

		/// <summary>
		/// The auto connection parameters list.
		/// </summary>
		private static readonly SerialPortStreamConnectionSettings[] _autoConnectionSettings = new[]
		{
			new SerialPortStreamConnectionSettings(9600, Parity.None, 0),
			new SerialPortStreamConnectionSettings(38400, Parity.None, 0)
		};

		#endregion
	}
}
