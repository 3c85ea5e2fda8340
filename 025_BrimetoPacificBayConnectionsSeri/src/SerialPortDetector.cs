using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Connections.Serial
{
	/// <summary>
	/// Helper methods class for detecting a list of serial ports
	/// </summary>
	public static class SerialPortDetector
	{
		#region SerialPort definition

		/// <summary>
		/// Serial port description
		/// </summary>
		public class SerialPortEntry
		{
			/// <summary>
			/// Port type enumeration
			/// </summary>
			public enum PortType
			{
				/// <summary>
				/// No serial port
				/// </summary>
				None,
				/// <summary>
				/// Unknown serial port type
				/// </summary>
				Unknown,
				/// <summary>
				/// Native serial port
				/// </summary>
				RS232,
				/// <summary>
				/// Serial port over USB
				/// </summary>
				USB,
				/// <summary>
				/// Serial port over Bluetooth
				/// </summary>
				Bluetooth
			}

			/// <summary>
			/// Serial port type, whether it is native RS232, RS232 over USB, etc
			/// </summary>
			public PortType Type { get; private set; }

			/// <summary>
			/// Index within that type, i.e. second USB serial port
			/// </summary>
			public int Index { get; private set; }

			/// <summary>
			/// Name of serial port, i.e. the path for a platform
			/// </summary>
			public string Name { get; private set; }

			/// <summary>
			/// Description
			/// </summary>
			public string Description { get; private set; }

			/// <summary>
			/// Create an instance of SerialPortEntry
			/// </summary>
			/// <param name="type">Type of entry</param>
			/// <param name="index">Index within that type</param>
			/// <param name="name">Name of serial port, i.e. path</param>
			/// <param name="description">Description of serial port found</param>
			public SerialPortEntry(PortType type, int index, string name, string description)
			{
				Type = type;
				Index = index;
				Name = name;
				Description = description;
			}
		}

		#endregion

		#region DetectPorts

		/// <summary>
		/// Detect serial ports
		/// </summary>
		/// <returns>Detected port(s), dictionary key is the absolute index</returns>
		public static Dictionary<int, SerialPortEntry> DetectPorts()
		{
			Dictionary<int, SerialPortEntry> detectedPorts = null;
			try
			{
				var scope = new ManagementScope();
				// Every Plug and Play device is listed and filtered by caption, because COM ports
				// of Bluetooth and USB adapters appear there rather than only in serial port
				// classes.
				var queryAllPorts = new SelectQuery("SELECT * FROM Win32_PnPEntity");
				var searcherAllPorts = new ManagementObjectSearcher(scope, queryAllPorts);

				SerialPortEntry serialPort = null;
				foreach (var currentPort in searcherAllPorts.Get())
				{
					if (currentPort["Caption"] == null)
						continue;
					var caption = currentPort["Caption"].ToString();

					// Only devices whose caption holds "(COM" are serial ports, as in "USB Serial
					// Port (COM6)".
					if (!caption.Contains("(COM"))
						continue;

					int index = 0;
					serialPort = null;

					var description = "";
					// "USB Serial Port (COM6)" gives Description "USB Serial Port" and PortNum 6,
					// so the port name becomes "COM6".
					var comMatch = System.Text.RegularExpressions.Regex.Match(caption, "(?<Description>.*)\\(COM(?<PortNum>\\d+)");
					if (comMatch.Success)
					{
						description = comMatch.Result("${Description}").Trim();
						int.TryParse(comMatch.Result("${PortNum}"), out index);

						var portName = string.Format("COM{0}", index);
						var deviceDetail = currentPort["DeviceID"].ToString();

						// Bluetooth ports are described by the paired device's name and service
						// name from the registry instead of the caption.
						if (deviceDetail.StartsWith("BTHENUM\\"))
						{
							var btMatch = Regex.Match(deviceDetail, @"BTHENUM\\(?<GUID>[{0-9a-fA-F\-}]*)_VID&(?<VID>[0-9a-fA-F]{8})_PID&(?<PID>[0-9a-fA-F]{4})\\[0-9a-fA-F]*&[0-9a-fA-F]*&[0-9a-fA-F]*&(?<ADDR>[0-9a-fA-F]*)_(?<SERVICE>[0-9a-fA-F]*)");
							// A Bluetooth device id that does not fit the expected layout drops
							// the port from the list entirely.
							if (!btMatch.Success)
								continue;

							var serviceClassGuid = btMatch.Result("${GUID}").ToLower();
							var address = btMatch.Result("${ADDR}").ToLower();
							var serviceId = btMatch.Result("${SERVICE}").ToLower();

							var deviceName = "??";
							var serviceName = "??";
							byte[] serviceNameBytes = null;

							serviceNameBytes = (byte[])Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\Devices\{0}", address), "Name", null);
							if (serviceNameBytes != null)
								deviceName = Encoding.UTF8.GetString(serviceNameBytes).TrimEnd('\0');

							var perDeviceKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\PerDevices");
							if (perDeviceKey != null)
							{
								var perDeviceSubKeyNames = perDeviceKey.GetSubKeyNames();
								// The first sub key with a service name for this address and
								// service wins.
								foreach (string perDeviceSubKeyName in perDeviceSubKeyNames)
								{
									serviceNameBytes = (byte[])Registry.GetValue(string.Format(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\BTHPORT\Parameters\Devices\{0}\ServicesFor{1}\{2}\{3}", address, perDeviceSubKeyName, serviceClassGuid, serviceId), "PriLangServiceName", null);
									if (serviceNameBytes != null)
									{
										serviceName = Encoding.UTF8.GetString(serviceNameBytes).TrimEnd('\0');
										break;
									}
								}
							}

							serialPort = new SerialPortEntry(SerialPortEntry.PortType.Bluetooth, index, portName, deviceName + ", BT " + serviceName);
						}
						else if (deviceDetail.StartsWith("FTDIBUS\\"))
						{
							var match = Regex.Match(deviceDetail, @"FTDIBUS\\VID_(?<VID>[0-9a-fA-F]{4})\+PID_(?<PID>[0-9a-fA-F]{4})\+(?<SerialNumber>\w{10})");
							// A FTDI id without a ten-character serial number keeps the caption
							// description and is typed Unknown rather than USB.
							if (match.Success)
							{
								match.Result("${VID}");
								match.Result("${PID}");
								var usbSerialNumber = match.Result("${SerialNumber}");
								serialPort = new SerialPortEntry(SerialPortEntry.PortType.USB, index, portName, usbSerialNumber + ", USB Serial");
							}
							else
								serialPort = new SerialPortEntry(SerialPortEntry.PortType.Unknown, index, portName, description);
						}
						else
							serialPort = new SerialPortEntry(SerialPortEntry.PortType.RS232, index, portName, description);
					}

					if (serialPort != null)
					{
						if (detectedPorts == null)
							detectedPorts = new Dictionary<int, SerialPortEntry>();
						// Ports are keyed by COM number; two devices reporting the same number
						// make Add throw.
						detectedPorts.Add(index, serialPort);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}

			// Null, not an empty dictionary, when no COM port is found.
			return detectedPorts;
		}

		#endregion
	}
}
