using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Brimeto.GalneNix.GNSS.Antenna
{
	/// <summary>
	/// Reads and stores antenna manager entries.
	/// </summary>
	public class AntennaManager
	{
		private const int UNDEFINED_ANTENNA = -1;
		private const string KEY_NAME = "Name";
		private const string KEY_TYPE = "Type";
		private const string KEY_MANUFACTURER = "Manufacturer";
		private const string KEY_CHARCODE = "CharCode";
		private const string KEY_MEASURMETHOD = "MeasMethod";
		private const string KEY_MEASMETHOD_ZERO = "MeasMethod0";
		private const string KEY_RINEXNAME = "rinexname";
		private const string KEY_ANT = "ant";
		private const string INI_COMMENT = ";";
		private const string INI_SECTION_START = "[";
		private const string INI_SECTION_END = "]";
		private const char INI_ENTRY_SPLIT = '=';

		private string _cachedAntennaName;
		private ReadOnlyDictionary<string, MeasurementMethod> _cachedMeasurementMethods;

		private Dictionary<string, Dictionary<string, string>> AntennaStorageBySectionName { get; set; }
		private Dictionary<string, Dictionary<string, string>> AntennaStorageByAntennaName { get; set; }
		private Dictionary<int, Dictionary<string, string>> AntennaStorageByTypeID { get; set; }
		private Dictionary<string, Dictionary<string, Dictionary<string, string>>> ReceiverAntennaStorage { get; set; }

		/// <summary>
		/// Reads the specified antenna and receiver antenna files.
		/// </summary>
		/// <param name="antennaFile">Path to antenna.ini file.</param>
		/// <param name="receiverAntennaFile">Path to receiver antenna.ini file.</param>
		/// <exception cref="ArgumentNullException">
		/// antennaFile and receiverAntennaFile cannot be null or empty.
		/// </exception>
		public void Read(string antennaFile, string receiverAntennaFile)
		{
			if (string.IsNullOrEmpty(antennaFile) || string.IsNullOrEmpty(receiverAntennaFile))
			{
				throw new ArgumentNullException();
			}

			FileStream antennaStream = null;
			FileStream receiverAntennaStream = null;
			try
			{
				antennaStream = File.Open(antennaFile, FileMode.Open, FileAccess.Read, FileShare.Read);
				receiverAntennaStream = File.Open(receiverAntennaFile, FileMode.Open, FileAccess.Read, FileShare.Read);
				Read(antennaStream, receiverAntennaStream);
			}
			finally
			{
				// Both streams are closed here even if opening the second file or parsing throws.
				CloseStream(antennaStream);
				CloseStream(receiverAntennaStream);
			}
		}

		/// <summary>
		/// Reads the specified antenna and receiver antenna streams.
		/// </summary>
		/// <param name="antennaStream">The antenna.ini stream.</param>
		/// <param name="receiverAntennaStream">The receiver antenna.ini stream.</param>
		/// <exception cref="ArgumentNullException">
		/// antennaStream and receiverAntennaStream cannot be null.
		/// </exception>
		public void Read(Stream antennaStream, Stream receiverAntennaStream)
		{
			if (antennaStream == null || receiverAntennaStream == null)
			{
				throw new ArgumentNullException();
			}

			// All stores are reset and the measurement cache is cleared, so no entries from an
			// earlier Read remain.
			AntennaStorageBySectionName = null;
			AntennaStorageByAntennaName = null;
			AntennaStorageByTypeID = null;
			ReceiverAntennaStorage = null;
			_cachedAntennaName = null;
			_cachedMeasurementMethods = null;
			ParseAntennaIni(antennaStream);
			ParseReceiverAntennaIni(receiverAntennaStream);
		}

		/// <summary>
		/// Gets the names of all antennas.
		/// </summary>
		/// <returns>List of antenna names.</returns>
		public IReadOnlyCollection<string> GetAntennas()
		{
			// Throws NullReferenceException if no valid antenna section has been read, because the
			// store is created only when the first section is accepted.
			return AntennaStorageByAntennaName.Keys;
		}

		/// <summary>
		/// Gets the names of all antennas for a specific receiver.
		/// </summary>
		/// <param name="receiverName">The name of the receiver.</param>
		/// <returns>List of antenna names, or null if receiver not found.</returns>
		public IReadOnlyCollection<string> GetAntennas(string receiverName)
		{
			Dictionary<string, Dictionary<string, string>> sectionEntries = null;
			// Throws if no receiver entry has been stored yet, and on a null receiver name.
			if (!ReceiverAntennaStorage.TryGetValue(receiverName, out sectionEntries))
			{
				return null;
			}

			return sectionEntries.Keys;
		}

		/// <summary>
		/// Gets the antenna type identifier.
		/// </summary>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <returns>Antenna type ID, or -1 if antenna not found.</returns>
		public int GetAntennaTypeID(string antennaName)
		{
			int typeID = UNDEFINED_ANTENNA;
			string typeString = string.Empty;
			Dictionary<string, string> sectionEntries = null;
			if (!AntennaStorageByAntennaName.TryGetValue(antennaName, out sectionEntries))
			{
				return UNDEFINED_ANTENNA;
			}

			if (!sectionEntries.TryGetValue(KEY_TYPE, out typeString))
			{
				return UNDEFINED_ANTENNA;
			}

			if (!int.TryParse(typeString, out typeID))
			{
				return UNDEFINED_ANTENNA;
			}

			return typeID;
		}

		/// <summary>
		/// Gets the name of the antenna.
		/// </summary>
		/// <param name="antennaTypeID">The antenna type identifier.</param>
		/// <returns>Antenna name, or null if antenna type not found.</returns>
		public string GetAntennaName(int antennaTypeID)
		{
			Dictionary<string, string> sectionEntries = null;
			if (!AntennaStorageByTypeID.TryGetValue(antennaTypeID, out sectionEntries))
			{
				return null;
			}

			string name = null;
			if (!sectionEntries.TryGetValue(KEY_NAME, out name))
			{
				return null;
			}

			return name;
		}

		/// <summary>
		/// Gets the names of all measurement methods for the 
		/// specified antenna by its name.
		/// </summary>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <returns>List of measurement method names, or null if antenna not found.</returns>
		public IReadOnlyCollection<string> GetMeasurementMethodNames(string antennaName)
		{
			ReadOnlyDictionary<string, MeasurementMethod> measurementMethods = null;
			// A one-entry cache keyed on the last antenna name; it is cleared by Read, so
			// after reloading files the methods are read again from the new data.
			if (object.Equals(_cachedAntennaName, antennaName))
			{
				measurementMethods = _cachedMeasurementMethods;
			}
			else
			{
				measurementMethods = GetMeasurementMethods(antennaName);
				_cachedAntennaName = antennaName;
				_cachedMeasurementMethods = measurementMethods;
			}
			if (measurementMethods == null)
			{
				return null;
			}

			return measurementMethods.Keys;
		}

		/// <summary>
		/// Applies the antenna offset for specified antenna to the height using 
		/// the method specified by its name.
		/// </summary>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <param name="measurementMethodName">The name of the measurement method.</param>
		/// <param name="height">Height to adjust.</param>
		public void ApplyAntennaOffset(string antennaName, string measurementMethodName, ref double height)
		{
			ReadOnlyDictionary<string, MeasurementMethod> measurementMethods = null;
			if (object.Equals(_cachedAntennaName, antennaName))
			{
				measurementMethods = _cachedMeasurementMethods;
			}
			else
			{
				measurementMethods = GetMeasurementMethods(antennaName);
				_cachedAntennaName = antennaName;
				_cachedMeasurementMethods = measurementMethods;
			}
			if (measurementMethods == null)
			{
				return;
			}

			MeasurementMethod measurementMethod = null;
			// An unknown method name also leaves the height unchanged; callers cannot tell this
			// apart from a successful call.
			if (!measurementMethods.TryGetValue(measurementMethodName, out measurementMethod))
			{
				return;
			}

			// The measured value plus the tape offset is treated as the hypotenuse and the radial
			// offset as one leg, so the vertical leg is sqrt((height + tape)^2 - radial^2). For
			// example, height 1.5, tape 0, radial 0.9 and vertical 0.1 give sqrt(2.25 - 0.81) =
			// 1.2, so the result is 1.3.
			double antennaHeight = Math.Pow(height + measurementMethod.Tape, 2) - Math.Pow(measurementMethod.Radial, 2);
			// When the radial offset exceeds height + tape the square root is undefined, so the
			// height is left exactly as passed in.
			if (antennaHeight >= 0)
			{
				antennaHeight = measurementMethod.Vertical + Math.Sqrt(antennaHeight);
				height = antennaHeight;
			}
		}

		/// <summary>
		/// Gets the character code for the specified antenna.
		/// </summary>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <returns>Character code, or null if antenna not found.</returns>
		private string GetAntennaCharCode(string antennaName)
		{
			string charCode = null;
			Dictionary<string, string> sectionEntries = null;
			if (!AntennaStorageByAntennaName.TryGetValue(antennaName, out sectionEntries))
			{
				return null;
			}

			if (!sectionEntries.TryGetValue(KEY_CHARCODE, out charCode))
			{
				return null;
			}

			return charCode;
		}

		/// <summary>
		/// Gets the measurement methods for the specified antenna by its name.
		/// </summary>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <returns>Dictionary of measurement methods, or null if antenna not found.</returns>
		private ReadOnlyDictionary<string, MeasurementMethod> GetMeasurementMethods(string antennaName)
		{
			Dictionary<string, string> sectionEntries = null;
			if (!AntennaStorageByAntennaName.TryGetValue(antennaName, out sectionEntries))
			{
				return null;
			}

			Dictionary<string, MeasurementMethod> entries = new Dictionary<string, MeasurementMethod>();
			double radial = 0;
			double vertical = 0;
			double tape = 0;
			string name = null;
			foreach (KeyValuePair<string, string> entry in sectionEntries)
			{
				// StartsWith matches MeasMethod0, MeasMethod1 and so on; the number in the key is
				// ignored and the method is keyed by its quoted name instead.
				if (entry.Key.StartsWith(KEY_MEASURMETHOD))
				{
					bool isParsed = true;
					// Expected value form is radial,vertical,tape,"name"; entries with fewer than
					// four fields are skipped, and fields past the fourth are ignored.
					string[] values = entry.Value.Split(',');
					if (values.Length < 4)
					{
						isParsed = false;
					}

					if (isParsed)
					{
						if (!double.TryParse(values[0], out radial))
						{
							isParsed = false;
						}

						if (!double.TryParse(values[1], out vertical))
						{
							isParsed = false;
						}

						if (!double.TryParse(values[2], out tape))
						{
							isParsed = false;
						}

						string[] nameValue = values[3].Split('"');
						// This assignment keeps the earlier result, so a failed number parse
						// above still skips the entry. The quoted name
						// must be the only quoted text in the fourth field.
						isParsed = isParsed && (nameValue.Length == 3);
						if (isParsed)
						{
							name = nameValue[1];
						}
					}

					if (isParsed)
					{
						// Add throws if two methods in the same section share a quoted name.
						entries.Add(name, new MeasurementMethod(radial, vertical, tape));
					}
				}
			}

			return new ReadOnlyDictionary<string, MeasurementMethod>(entries);
		}

		/// <summary>
		/// Parses the antenna.ini and stores each section by name.
		/// </summary>
		/// <param name="stream">The stream.</param>
		private void ParseAntennaIni(Stream stream)
		{
			bool isProcessing = false;
			string sectionName = null;
			string[] values = null;
			string line = string.Empty;
			Dictionary<string, string> sectionEntries = null;
			int rinexNameIndex = 0;
			StreamReader reader = new StreamReader(stream);
			while (line != null)
			{
				line = reader.ReadLine();
				if (line == null)
				{
					// End of file flushes the last section, which has no following header or blank
					// line.
					ProcessAntennaSectionEntries(sectionName, sectionEntries);
					sectionName = null;
					sectionEntries = null;
					continue;
				}

				line = line.Trim();
				if (string.IsNullOrEmpty(line))
				{
					// A blank line ends the current section; key lines after it are ignored until
					// the next section header.
					ProcessAntennaSectionEntries(sectionName, sectionEntries);
					sectionName = null;
					sectionEntries = null;
					isProcessing = false;
					continue;
				}
				else if (line.StartsWith(INI_COMMENT))
				{
					continue;
				}
				else if (line.Length < 3)
				{
					continue;
				}

				if (line.StartsWith(INI_SECTION_START) && line.EndsWith(INI_SECTION_END))
				{
					ProcessAntennaSectionEntries(sectionName, sectionEntries);
					sectionName = null;
					sectionEntries = null;
					sectionName = line.Substring(1, line.Length - 2);
					rinexNameIndex = 0;
					sectionEntries = new Dictionary<string, string>();
					isProcessing = true;
				}
				else if (isProcessing)
				{
					values = line.Split(INI_ENTRY_SPLIT);
					// Values containing '=' split into more than two parts and the whole line is
					// skipped.
					if (values.Length == 2)
					{
						values[0] = values[0].Trim();
						values[1] = values[1].Trim();
						if (isProcessing)
						{
							// Each rinexname key gets a running suffix (rinexname0, rinexname1,
							// ...) so repeated keys in one section are all kept instead of dropped
							// as duplicates.
							if (values[0].ToLower().StartsWith(KEY_RINEXNAME))
							{
								values[0] += string.Format("{0}", rinexNameIndex);
								rinexNameIndex++;
							}

							string valueKey = values[0];
							// For any other repeated key only the first value in the section is
							// kept.
							if (!sectionEntries.ContainsKey(valueKey))
							{
								sectionEntries.Add(valueKey, values[1]);
							}
						}
					}
				}
			}

			reader.Close();
			reader.Dispose();
			reader = null;
		}

		/// <summary>
		/// Parses the receiver_antenna.ini and maps receivers to antennas.
		/// </summary>
		/// <param name="stream">The stream.</param>
		private void ParseReceiverAntennaIni(Stream stream)
		{
			bool isProcessing = false;
			string sectionName = null;
			string[] values = null;
			string line = string.Empty;
			Dictionary<string, Dictionary<string, string>> sectionEntries = null;
			StreamReader reader = new StreamReader(stream);
			while (line != null)
			{
				line = reader.ReadLine();
				if (line == null)
				{
					continue;
				}

				line = line.Trim();
				if (string.IsNullOrEmpty(line))
				{
					isProcessing = false;
					continue;
				}
				else if (line.StartsWith(INI_COMMENT))
				{
					continue;
				}
				else if (line.Length < 3)
				{
					continue;
				}

				if (line.StartsWith(INI_SECTION_START) && line.EndsWith(INI_SECTION_END))
				{
					sectionName = line.Substring(1, line.Length - 2);
					sectionEntries = new Dictionary<string, Dictionary<string, string>>();
					isProcessing = true;
				}
				else if (isProcessing)
				{
					values = line.Split(INI_ENTRY_SPLIT);
					if (values.Length == 2)
					{
						values[0] = values[0].Trim();
						values[1] = values[1].Trim();
						if (isProcessing)
						{
							// Keys that do not start with "ant" are skipped, and reading goes on
							// with the rest of the file.
							if (!values[0].ToLower().StartsWith(KEY_ANT))
							{
								// This is not an Ant* key for the receiver, so 
								// skip it.
								continue;
							}

							// The antenna is looked up by its section name in the antenna file, so
							// antenna.ini must be parsed first; an unknown name is skipped
							// silently.
							ProcessReceiverAntennaEntry(sectionName, values[0], values[1], sectionEntries);
						}
					}
				}
			}

			reader.Close();
			reader.Dispose();
			reader = null;
		}

		/// <summary>
		/// Adds and stores an antenna by type, name and antenna name.
		/// </summary>
		/// <param name="sectionName">The name of the antenna.</param>
		/// <param name="sectionEntries">The name-value entries in the antenna.</param>
		private void ProcessAntennaSectionEntries(string sectionName, Dictionary<string, string> sectionEntries)
		{
			// The section entries are required.
			if (string.IsNullOrEmpty(sectionName))
			{
				return;
			}

			if (sectionEntries == null)
			{
				return;
			}

			// Make sure the section entries contain the name, 
			// manufacturer, charcode, type and measurement method.
			if (!sectionEntries.ContainsKey(KEY_NAME) ||
				!sectionEntries.ContainsKey(KEY_MANUFACTURER) ||
				!sectionEntries.ContainsKey(KEY_CHARCODE) ||
				!sectionEntries.ContainsKey(KEY_TYPE) ||
				!sectionEntries.ContainsKey(KEY_MEASMETHOD_ZERO))
			{
				return;
			}

			string antennaName = null;
			if (!sectionEntries.TryGetValue(KEY_NAME, out antennaName))
			{
				return;
			}

			string antennaType = null;
			if (!sectionEntries.TryGetValue(KEY_TYPE, out antennaType))
			{
				return;
			}

			int typeID = UNDEFINED_ANTENNA;
			if (!int.TryParse(antennaType, out typeID))
			{
				return;
			}

			Dictionary<string, Dictionary<string, string>> antennaStorageBySectionName = AntennaStorageBySectionName;
			if (antennaStorageBySectionName == null)
			{
				antennaStorageBySectionName = new Dictionary<string, Dictionary<string, string>>();
			}

			Dictionary<string, Dictionary<string, string>> antennaStorageByAntennaName = AntennaStorageByAntennaName;
			if (antennaStorageByAntennaName == null)
			{
				antennaStorageByAntennaName = new Dictionary<string, Dictionary<string, string>>();
			}

			Dictionary<int, Dictionary<string, string>> antennaStorageByTypeID = AntennaStorageByTypeID;
			if (antennaStorageByTypeID == null)
			{
				antennaStorageByTypeID = new Dictionary<int, Dictionary<string, string>>();
			}

			// The three stores share the same entries dictionary; on duplicate section names,
			// antenna names or type IDs the first section wins in that store only, so the stores
			// can disagree.
			if (!antennaStorageBySectionName.ContainsKey(sectionName))
			{
				antennaStorageBySectionName.Add(sectionName, sectionEntries);
			}

			if (!antennaStorageByAntennaName.ContainsKey(antennaName))
			{
				antennaStorageByAntennaName.Add(antennaName, sectionEntries);
			}

			if (!antennaStorageByTypeID.ContainsKey(typeID))
			{
				antennaStorageByTypeID.Add(typeID, sectionEntries);
			}

			// The stores are assigned back because each may have been created above on the first
			// accepted section.
			AntennaStorageByTypeID = antennaStorageByTypeID;
			AntennaStorageByAntennaName = antennaStorageByAntennaName;
			AntennaStorageBySectionName = antennaStorageBySectionName;
		}

		/// <summary>
		/// Adds and stores a receiver antenna by receiver name, antenna index and antenna name.
		/// </summary>
		/// <param name="receiverName">The name of the receiver.</param>
		/// <param name="antennaIndex">The index of the antenna.</param>
		/// <param name="antennaName">The name of the antenna.</param>
		/// <param name="sectionEntries">The name-value entries in the receiver 
		/// antenna.
		/// </param>
		private void ProcessReceiverAntennaEntry(string receiverName, string antennaIndex, string antennaName, Dictionary<string, Dictionary<string, string>> sectionEntries)
		{
			// Get the antenna by its section name.
			Dictionary<string, string> sectionEntry = null;
			if (!AntennaStorageBySectionName.TryGetValue(antennaName, out sectionEntry))
			{
				return;
			}

			// Add throws if the same antenna is listed twice for one receiver.
			sectionEntries.Add(antennaName, sectionEntry);

			Dictionary<string, Dictionary<string, Dictionary<string, string>>> receiverAntennaStorage = ReceiverAntennaStorage;
			if (receiverAntennaStorage == null)
			{
				receiverAntennaStorage = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
			}

			// The receiver is registered with its live dictionary on its first antenna, so later
			// antennas added to that dictionary appear without re-registering. A second section
			// with the same receiver name is not merged.
			if (!receiverAntennaStorage.ContainsKey(receiverName))
			{
				receiverAntennaStorage.Add(receiverName, sectionEntries);
			}

			ReceiverAntennaStorage = receiverAntennaStorage;
		}

		private void CloseStream(Stream stream)
		{
			if (stream == null)
			{
				return;
			}

			stream.Close();
			stream.Dispose();
			stream = null;
		}

		/// <summary>
		/// Stores a measurement method for an antenna.
		/// </summary>
		private class MeasurementMethod
		{
			public double Radial { get; private set; }
			public double Vertical { get; private set; }
			public double Tape { get; private set; }

			public MeasurementMethod(double radial, double vertical, double tape)
			{
				Radial = radial;
				Vertical = vertical;
				Tape = tape;
			}
		}
	}
}
