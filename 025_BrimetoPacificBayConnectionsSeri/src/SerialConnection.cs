using System;
using System.IO.Ports;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Serial
{
	/// <summary>
	/// A connection to a <see cref="SerialPort"/> gnss receiver. This is properly created using a <see cref="SerialConnectionFactory"/>, <see cref="IConnection.Create(Uri)">Create(connectionUri)</see> is called
	/// with a connection Uri defining the port and connection settings. 
	/// It may be registered with a <see cref="ConnectionFactory"/>.
	/// <para>
	/// Example Ids: ser:///portid:COM6/:?baudrate=115200+parity=None        ser://COM6/?baudrate=115200+parity=None
	/// </para>
	/// Mobile platform example Id: ser:///portid:/Device/Port1:?baudrate=115200+parity=None
	/// </summary>
	public class SerialConnection : Brimeto.PacificBay.Connections.Core.StreamConnection
	{
		#region Protected fields

		/// <summary>
		/// The serial connection settings.
		/// </summary>
		protected new SerialConnectionSettings _settings;

		#endregion

		#region Public properties

		/// <summary>
		/// The connection settings.
		/// </summary>
		public new SerialConnectionSettings Settings
		{
			get { return _settings; }
			set { SetSettings(value); }
		}

		/// <summary>
		/// The serial port.
		/// </summary>
		public SerialPort SerialPort { get; protected set; }

		#endregion

		#region Constructor, etc.

		#region Public methods

		/// <summary>
		/// The Connection Constructor takes all the properties for the resource
		/// </summary>
		/// <param name="serialPort">An existing <see cref="SerialPort" />.</param>
		/// <param name="settings">The <see cref="SerialConnectionSettings" />.</param>
		public SerialConnection(SerialPort serialPort, SerialConnectionSettings settings)
		{
			// Only a null port is rejected; a null settings argument is not checked here and fails
			// when BaudRate is read below.
			if (serialPort == null)
				throw new ArgumentNullException();
			// Line settings and buffer sizes are applied to a closed port, so any port that
			// arrives open is closed first.
			if (serialPort.IsOpen)
				serialPort.Close();

			serialPort.ReadBufferSize = 1024 * 2;
			serialPort.WriteBufferSize = 1024 * 2;
			// Reads never time out at the port level; idle detection is left to StreamConnection
			// using the settings' IdleTimeout.
			serialPort.ReadTimeout = SerialPort.InfiniteTimeout; // Read timeout managed by StreamConnection
			serialPort.WriteTimeout = 1000;

			serialPort.BaudRate = settings.BaudRate;
			serialPort.Parity = settings.Parity;
			// Framing is always 8 data bits and one stop bit; only baud rate and parity come from
			// the settings.
			serialPort.DataBits = 8;
			serialPort.StopBits = StopBits.One;
			// DTR and RTS are both raised, since some receivers only transmit while these lines
			// are asserted.
			serialPort.DtrEnable = serialPort.RtsEnable = true;

			SerialPort = serialPort;
			// Frame errors from this port drive the baud rate search in OnErrorReceived.
			serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(OnErrorReceived);

			_settings = settings;
			// Both the derived and the base settings fields must point at the same object, because
			// StreamConnection reads its own copy.
			base._settings = _settings;

			// Each connection starts outside a detection cycle, so the first frame error begins a
			// fresh pass through the list.
			PerformingAutoConnectionSettings = false;
			Log.Instance<SerialConnection>(this).DebugFormat("Initial connection settings, BaudRate: {0}, Parity: {1}, Timeout: {2}ms", Settings.BaudRate, Settings.Parity.ToString(), Settings.IdleTimeout);
		}

		/// <summary>
		/// The "Destructor"
		/// </summary>
		~SerialConnection()
		{
			// The finalizer takes the same path as Close, so a connection that was never closed
			// still releases the port and detaches the handler.
			CloseSerialConnection();
		}

		/// <see cref="Core.IConnection.Open" />
		public override bool Open()
		{
			var serialPort = SerialPort;
			// Open does not reopen a port already released by Close; SerialPort is null then and
			// this line throws.
			if (!serialPort.IsOpen)
				serialPort.Open();

			if (serialPort.IsOpen)
			{
				// The port's BaseStream is handed to StreamConnection, which then owns the
				// reading.
				SetStream(serialPort.BaseStream, true);
				if (base.Open())
					return true;
			}

			return false;
		}

		/// <see cref="Core.IConnection.Close" />
		public override void Close()
		{
			CloseSerialConnection();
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
				// Only framing errors are acted on; overrun, parity and buffer-full errors are
				// ignored.
				case SerialError.Frame:
					// When connection settings are wrong a frame error is received, we can change the connection settings to see if that cures the problem
					// When we are doing this the reception of the frame error is suppressed
					PerformAutoConnectionSettingsDetection();
					break;
			}
		}

		/// <summary>
		/// Handle read exception.
		/// </summary>
		/// <param name="ex">The Exception.</param>
		/// <returns>True if the exception is handled, false otherwise.</returns>
		protected override bool HandleReadException(Exception ex)
		{
			// See Note [Serial-Port-Exception-Handling]
			return true;
		}

		/// <summary>
		/// Set the connection settings.
		/// </summary>
		/// <param name="settings">The <see cref="SerialConnectionSettings" />.</param>
		protected virtual void SetSettings(SerialConnectionSettings settings)
		{
			var serialPort = SerialPort;
			// New line settings are applied to the port whether it is open or closed, so a later
			// Open uses them.
			if (serialPort != null)
			{
				serialPort.BaudRate = settings.BaudRate;
				serialPort.Parity = settings.Parity;
				serialPort.DataBits = 8;
				serialPort.StopBits = StopBits.One;
				serialPort.DtrEnable = serialPort.RtsEnable = true;
				// Bytes received at the old baud rate are discarded so they are not parsed as data
				// at the new rate.
				if (serialPort.IsOpen)
					serialPort.DiscardInBuffer();
			}

			_settings = settings;
			base._settings = settings;
		}

		/// <summary>
		/// Close the serial port and release all associated resources.
		/// </summary>
		protected void CloseSerialConnection()
		{
			var serialPort = SerialPort;
			// The property is cleared before closing, so a second Close or the finalizer finds
			// null and skips the port.
			SerialPort = null;

			if (serialPort != null)
			{
				try
				{
					if (serialPort.IsOpen)
						serialPort.Close();
					// The handler is detached even after a failed Close attempt is skipped only if
					// Close itself did not throw; both are inside one try.
					serialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(OnErrorReceived);
				}
				catch (Exception)
				{ }
				try
				{
					serialPort = Helpers.Dispose(serialPort);
				}
				catch (Exception)
				{
					// See Note [Serial-Port-Exception-Handling]
				}
			}

			// The base stream is closed whether or not a port was present.
			base.CloseStreamConnection();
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
				Log.Instance<SerialConnection>(this).DebugFormat("Assuming wrong connection settings, BaudRate: {0}, Parity: {1}, attempting to auto detect connection settings", Settings.BaudRate, Settings.Parity.ToString());
				_autoConnectionSettingsIndex = -1;
				PerformingAutoConnectionSettings = true;
				PauseSending = true;
			}
			// Each later frame error moves to the next candidate, so one error equals one step
			// through the list.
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
				// When the list runs out the cycle ends and PauseSending stays set; the next frame
				// error starts a new cycle from the beginning.
				if (_autoConnectionSettingsIndex >= _autoConnectionSettings.Length)
				{
					Log.Instance<SerialConnection>(this).Debug("Exhausted auto connection settings list, auto connection failed");
					_autoConnectionSettingsIndex = 0;
					PerformingAutoConnectionSettings = false;
					doAutoConnectionSettings = false;
				}
				else
				{
					var nextAutoConnectionSettings = _autoConnectionSettings[_autoConnectionSettingsIndex];
					Log.Instance<SerialConnection>(this).DebugFormat("Selecting auto connection settings, BaudRate: {0}, Parity: {1}...", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
					// A candidate equal to the current settings is skipped, so a port already at
					// 9600 goes straight to 38400.
					if (nextAutoConnectionSettings.BaudRate != Settings.BaudRate || nextAutoConnectionSettings.Parity != Settings.Parity)
					{
						Log.Instance<SerialConnection>(this).DebugFormat("Selected auto connection settings, BaudRate: {0}, Parity: {1}, are different from current settings, will use these settings", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
						// The current IdleTimeout is kept; the zero timeout in the candidate list
						// is never applied.
						SetSettings(new SerialConnectionSettings(nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity, Settings.IdleTimeout));
						changedConnectionSettings = true;
						doAutoConnectionSettings = false;
					}
					else
						Log.Instance<SerialConnection>(this).DebugFormat("Selected auto connection settings, BaudRate: {0}, Parity: {1}, are the same as the current settings, these are rejected, making another selection...", nextAutoConnectionSettings.BaudRate, nextAutoConnectionSettings.Parity.ToString());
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
		private static readonly SerialConnectionSettings[] _autoConnectionSettings = new[]
		{
			new SerialConnectionSettings(9600, Parity.None, 0),
			new SerialConnectionSettings(38400, Parity.None, 0)
		};

		#endregion
	}
}
