// Small replacement for RJCP.IO.Ports' line-setting enums (not served by any registry), holding
// only the members this program names. The values are those of System.IO.Ports, to which
// SerialPortStream hands them on.
namespace RJCP.IO.Ports
{
	public enum Parity
	{
		None = 0
	}

	public enum StopBits
	{
		One = 1
	}

	/// <summary>
	/// Line errors reported by <see cref="SerialPortStream.ErrorReceived"/>.
	/// </summary>
	public enum SerialError
	{
		Frame = 8
	}
}
