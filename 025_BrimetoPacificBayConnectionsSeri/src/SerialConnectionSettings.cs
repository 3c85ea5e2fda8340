using System.IO.Ports;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.PacificBay.Connections.Serial
{
	/// <summary>
	/// Serial Port Connection Settings.
	/// </summary>
	public class SerialConnectionSettings : ConnectionSettings
	{
		#region Public properties

		/// <summary>
		/// Serial port baud rate.
		/// </summary>
		public int BaudRate { get; set; }

		/// <summary>
		/// Serial port parity.
		/// </summary>
		public Parity Parity { get; set; }

		#endregion

		#region Constructor, etc.

		/// <summary>
		/// Serial Port Connection Settings
		/// </summary>
		/// <param name="baudRate">Baud Rate</param>
		/// <param name="parity">Parity</param>
		/// <param name="idleTimeout">Idle timeout</param>
		public SerialConnectionSettings(int baudRate, Parity parity, int idleTimeout)
			: base(idleTimeout)
		{
			// No range check; values are applied to the port as given.
			BaudRate = baudRate;
			Parity = parity;
		}

		#endregion
	}
}
