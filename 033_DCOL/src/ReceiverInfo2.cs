/*
 * Builds a receiver description from one string of ';'-separated records, each a comma-separated
 * list whose first field is the key. The constructor upper-cases and trims the key, hashes it with
 * Fnv1aHasher to pick a case, and confirms the match against a resource string before passing the
 * whole field array to one Parse method. Unknown keys are skipped, and a repeated key overwrites
 * what an earlier record set. Any exception ends the loop and is logged, so properties parsed
 * before it keep their values and the rest stay unset.
 */
using Brimeto.Logging;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Brimeto.PacificBay.GNSS.System.Core;
using IVersionInfo = Brimeto.PacificBay.GNSS.System.Core.IVersionInfo;

internal sealed class ReceiverInfo2
{
	public string ProductName { get; private set; }

	public ReceiverInfo2.SerialFormatInfo SerialFormat { get; private set; }

	public string BuildLabel { get; private set; }

	public IVersionInfo FirmwareVersion { get; private set; }

	public IVersionInfo HardwareVersion { get; private set; }

	public ReadOnlyCollection<string> Options { get; set; }

	public string Channel { get; private set; }

	public string Region { get; private set; }

	public string Variant { get; private set; }

	public IVersionInfo ProtocolVersion { get; private set; }

	public IVersionInfo LoaderVersion { get; private set; }

	public ReceiverInfo2(string data)
	{
		try
		{
			// A null data throws here and is logged by the catch below, leaving every property
			// unset.
			string[] records = data.Split(new char[]
			{
				';'
			});
			foreach (string record in records)
			{
				string[] fields = record.Split(new char[]
				{
					','
				});
				// Only the key is normalised; values in later fields keep their case and
				// surrounding spaces.
				string key = fields[0].ToUpper(CultureInfo.InvariantCulture).Trim();
				uint hash = Fnv1aHasher.ComputeHash(key);
				// The hash only narrows the choice; each case's string comparison rejects other
				// keys sharing that hash.
				switch (hash)
				{
				case 123687180U:
					if (key == ResourceText.GetString(29885))
					{
						this.ParseProductName(fields);
					}
					break;
				case 620752934U:
					if (key == ResourceText.GetString(29877))
					{
						this.ParseSerialFormat(fields);
					}
					break;
				case 3296305320U:
					if (key == ResourceText.GetString(29872))
					{
						this.ParseBuildLabel(fields);
					}
					break;
				case 3552295351U:
					if (key == ResourceText.GetString(29861))
					{
						this.ParseVersions(fields);
					}
					break;
				case 848618697U:
					if (key == ResourceText.GetString(29789))
					{
						this.ParseOptions(fields);
					}
					break;
				case 1043610937U:
					if (key == ResourceText.GetString(29784))
					{
						this.ParseChannel(fields);
					}
					break;
				case 1387956774U:
					if (key == ResourceText.GetString(29777))
					{
						this.ParseRegion(fields);
					}
					break;
				case 1585666125U:
					if (key == ResourceText.GetString(29772))
					{
						this.ParseVariant(fields);
					}
					break;
				case 2835946091U:
					if (key == ResourceText.GetString(29770))
					{
						this.ParseProtocolVersion(fields);
					}
					break;
				case 1892308372U:
					if (key == ResourceText.GetString(29763))
					{
						this.ParseLoaderVersion(fields);
					}
					break;
				}
			}
		}
		catch (Exception ex)
		{
			// The exception is logged and not rethrown, so the caller gets an object that may be
			// only partly filled.
			Log.Instance<ReceiverInfo2>(this).Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Takes the second field as is and ignores further ones; a record holding only the key leaves
	/// ProductName unchanged.
	/// </summary>
	private void ParseProductName(string[] fields)
	{
		if (fields.Length > 1)
		{
			this.ProductName = fields[1];
		}
	}

	/// <summary>
	/// Fills five integers, then two characters, by position from the fields after the key. An
	/// empty numeric field leaves that member at zero but still uses up its position, so "KEY,,3"
	/// sets MinorCode to 3. A non-numeric field throws before SerialFormat is assigned, so the
	/// earlier value stays.
	/// </summary>
	private void ParseSerialFormat(string[] fields)
	{
		ReceiverInfo2.SerialFormatInfo info = new ReceiverInfo2.SerialFormatInfo();
		int i = 1;
		string text;
		if (fields.Length > i)
		{
			text = fields[i];
			if (!string.IsNullOrEmpty(text))
			{
				info.PortIndex = int.Parse(text, CultureInfo.InvariantCulture);
			}
			i++;
		}
		if (fields.Length > i)
		{
			text = fields[i];
			if (!string.IsNullOrEmpty(text))
			{
				info.MinorCode = int.Parse(text, CultureInfo.InvariantCulture);
			}
			i++;
		}
		if (fields.Length > i)
		{
			text = fields[i];
			if (!string.IsNullOrEmpty(text))
			{
				info.PatchCode = int.Parse(text, CultureInfo.InvariantCulture);
			}
			i++;
		}
		if (fields.Length > i)
		{
			text = fields[i];
			if (!string.IsNullOrEmpty(text))
			{
				info.BuildCode = int.Parse(text, CultureInfo.InvariantCulture);
			}
			i++;
		}
		if (fields.Length > i)
		{
			text = fields[i];
			if (!string.IsNullOrEmpty(text))
			{
				info.RevisionCode = int.Parse(text, CultureInfo.InvariantCulture);
			}
			i++;
		}
		if (fields.Length > i)
		{
			// Only the first character is kept, so "AB" gives 'A'.
			info.PrefixChar = fields[i++][0];
		}
		if (fields.Length > i)
		{
			info.SuffixChar = fields[i++][0];
		}
		this.SerialFormat = info;
	}

	private void ParseBuildLabel(string[] fields)
	{
		if (fields.Length > 1)
		{
			this.BuildLabel = fields[1];
		}
	}

	/// <summary>
	/// Reads firmware version and date from fields one and two, then hardware version and date from
	/// fields three and four. The locals are shared, so a missing or empty hardware field repeats
	/// the firmware value: with only "KEY,2" HardwareVersion gets version 2 like FirmwareVersion.
	/// </summary>
	private void ParseVersions(string[] fields)
	{
		double version = 0.0;
		int year = 0;
		int day = 0;
		int month = 0;
		int index = 1;
		if (fields.Length > index)
		{
			string text = fields[index];
			if (!string.IsNullOrEmpty(text))
			{
				string[] parts = text.Split(new char[]
				{
					'.'
				});
				int partCount = parts.Length;
				if (partCount != 1)
				{
					if (partCount != 2)
					{
						if (partCount != 3)
						{
							version = double.Parse(string.Format(ResourceText.GetString(29800), parts[0], parts[1], parts[2]), CultureInfo.InvariantCulture);
						}
						else
						{
							version = double.Parse(string.Format(ResourceText.GetString(29800), parts[0], parts[1], parts[2]), CultureInfo.InvariantCulture);
						}
					}
					else
					{
						version = double.Parse(string.Format(ResourceText.GetString(29808), parts[0], parts[1]), CultureInfo.InvariantCulture);
					}
				}
				else
				{
					version = double.Parse(string.Format(ResourceText.GetString(29818), parts[0]), CultureInfo.InvariantCulture);
				}
			}
			index++;
		}
		if (fields.Length > index)
		{
			string text = fields[index];
			if (!string.IsNullOrEmpty(text))
			{
				DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
				dateTimeFormatInfo.ShortDatePattern = ResourceText.GetString(29725);
				DateTime dateTime = DateTime.Parse(text, dateTimeFormatInfo);
				day = dateTime.Day;
				month = dateTime.Month;
				year = dateTime.Year;
			}
			index++;
		}
		// Assigned before the hardware fields are read, so a record holding only the key still
		// sets it, with version and date parts all zero.
		this.FirmwareVersion = new VersionInfo(version, year, month, day);
		if (fields.Length > index)
		{
			string text = fields[index];
			if (!string.IsNullOrEmpty(text))
			{
				// Parsed directly with the invariant culture, without the part-count formatting
				// used for the firmware version.
				version = double.Parse(text, CultureInfo.InvariantCulture);
			}
			index++;
		}
		if (fields.Length > index)
		{
			string text = fields[index];
			if (!string.IsNullOrEmpty(text))
			{
				DateTimeFormatInfo dateTimeFormatInfo2 = new DateTimeFormatInfo();
				dateTimeFormatInfo2.ShortDatePattern = ResourceText.GetString(29725);
				DateTime dateTime2 = DateTime.Parse(text, dateTimeFormatInfo2);
				day = dateTime2.Day;
				month = dateTime2.Month;
				year = dateTime2.Year;
			}
			index++;
		}
		this.HardwareVersion = new VersionInfo(version, year, month, day);
	}

	/// <summary>
	/// Copies every field after the key, empty ones included: "KEY,A,,B" gives A, an empty string
	/// and B, and a record holding only the key gives an empty list. Split returns at least one
	/// element, so the array length is never negative.
	/// </summary>
	private void ParseOptions(string[] fields)
	{
		string[] options = new string[fields.Length - 1];
		int position = -1;
		string[] source = fields;
		int i = 0;
		while (i < source.Length)
		{
			string value = source[i];
			if (position == -1)
			{
				position++;
			}
			else
			{
				options[position++] = value;
			}
			i++;
		}
		this.Options = new ReadOnlyCollection<string>(options);
	}

	/// <summary>
	/// Same rule as ParseProductName: second field as is, unchanged when absent.
	/// </summary>
	private void ParseChannel(string[] fields)
	{
		if (fields.Length > 1)
		{
			this.Channel = fields[1];
		}
	}

	private void ParseRegion(string[] fields)
	{
		if (fields.Length > 1)
		{
			this.Region = fields[1];
		}
	}

	private void ParseVariant(string[] fields)
	{
		if (fields.Length > 1)
		{
			this.Variant = fields[1];
		}
	}

	/// <summary>
	/// Sets ProtocolVersion only when the second field is present and non-empty; otherwise it keeps
	/// its prior value, null if never set.
	/// </summary>
	private void ParseProtocolVersion(string[] fields)
	{
		if (fields.Length > 1)
		{
			string text = fields[1];
			if (!string.IsNullOrEmpty(text))
			{
				double version = double.Parse(text, CultureInfo.InvariantCulture);
				this.ProtocolVersion = new VersionInfo(version);
			}
		}
	}

	/// <summary>
	/// Works like ParseProtocolVersion, building a VersionInfo from the number alone.
	/// </summary>
	private void ParseLoaderVersion(string[] fields)
	{
		if (fields.Length > 1)
		{
			string text = fields[1];
			if (!string.IsNullOrEmpty(text))
			{
				double version = double.Parse(text, CultureInfo.InvariantCulture);
				this.LoaderVersion = new VersionInfo(version);
			}
		}
	}

	/// <summary>
	/// Plain holder whose members default to zero or '\0' until ParseSerialFormat sets them.
	/// </summary>
	public class SerialFormatInfo
	{
		public int PortIndex
		{
			get
			{
				return this.portIndex;
			}
			set
			{
				this.portIndex = value;
			}
		}

		public int MinorCode
		{
			get
			{
				return this.minorCode;
			}
			set
			{
				this.minorCode = value;
			}
		}

		public int PatchCode
		{
			get
			{
				return this.patchCode;
			}
			set
			{
				this.patchCode = value;
			}
		}

		public int BuildCode
		{
			get
			{
				return this.buildCode;
			}
			set
			{
				this.buildCode = value;
			}
		}

		public int RevisionCode
		{
			get
			{
				return this.revisionCode;
			}
			set
			{
				this.revisionCode = value;
			}
		}

		public char PrefixChar
		{
			get
			{
				return this.prefixChar;
			}
			set
			{
				this.prefixChar = value;
			}
		}

		public char SuffixChar
		{
			get
			{
				return this.suffixChar;
			}
			set
			{
				this.suffixChar = value;
			}
		}

		public SerialFormatInfo()
		{
		}

		private int portIndex;

		private int minorCode;

		private int patchCode;

		private int buildCode;

		private int revisionCode;

		private char prefixChar;

		private char suffixChar;
	}

	/// <summary>
	/// Plain holder of a name and three integers, defaulting to null and zero.
	/// </summary>
	public class ReleaseRecord
	{
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public int MajorNumber
		{
			get
			{
				return this.majorNumber;
			}
			set
			{
				this.majorNumber = value;
			}
		}

		public int MinorNumber
		{
			get
			{
				return this.minorNumber;
			}
			set
			{
				this.minorNumber = value;
			}
		}

		public int BuildNumber
		{
			get
			{
				return this.buildNumber;
			}
			set
			{
				this.buildNumber = value;
			}
		}

		public ReleaseRecord()
		{
		}

		private string name;

		private int majorNumber;

		private int minorNumber;

		private int buildNumber;
	}
}
