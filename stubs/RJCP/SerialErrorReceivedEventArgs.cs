// Small replacement for RJCP.IO.Ports' SerialErrorReceivedEventArgs (not served by any
// registry): carries the line error that SerialPortStream hands on from System.IO.Ports.
using System;

namespace RJCP.IO.Ports
{
	public class SerialErrorReceivedEventArgs : EventArgs
	{
		public SerialErrorReceivedEventArgs(SerialError eventType)
		{
			EventType = eventType;
		}

		public SerialError EventType { get; private set; }
	}
}
