using System;
using System.Text;

namespace Brimeto.PacificBay.Core
{
	public static class ByteArrayPrinter
	{
		private const int BytesPerLine = 16;

		/// <summary>
		/// Gives a hex dump for logging: one line per 16 bytes with the offset, the bytes in hex
		/// and their printable ASCII characters ('.' for the others).
		/// </summary>
		public static string PrettyPrint(this byte[] data)
		{
			if (data == null)
				return String.Empty;

			StringBuilder text = new StringBuilder();
			for (int line = 0; line < data.Length; line += BytesPerLine)
			{
				int count = Math.Min(BytesPerLine, data.Length - line);

				text.AppendFormat("{0:X4}: ", line);
				for (int i = 0; i < BytesPerLine; ++i)
				{
					if (i < count)
						text.AppendFormat("{0:X2} ", data[line + i]);
					else
						text.Append("   ");
				}

				text.Append(' ');
				for (int i = 0; i < count; ++i)
				{
					byte value = data[line + i];
					text.Append(value >= 0x20 && value < 0x7F ? (char)value : '.');
				}

				text.AppendLine();
			}

			return text.ToString();
		}
	}
}
