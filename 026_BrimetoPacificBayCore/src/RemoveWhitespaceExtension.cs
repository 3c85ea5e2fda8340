/*
 * Returns a copy of the string without the chars that char.IsWhiteSpace accepts, reading each char
 * once through a StringReader; a null input throws at input.Length.
 */
using System.IO;
using System.Text;

namespace Brimeto.PacificBay.Core
{
	public static class RemoveWhitespaceExtension
	{
	    public static string RemoveWhitespace(this string input)
	    {
	        var builder = new StringBuilder(input.Length);
	        using (var reader = new StringReader(input))
	        {
	            for (int i = 0; i < input.Length; i++)
	            {
	                var c = (char)reader.Read();

	                if (!char.IsWhiteSpace(c))
	                    builder.Append(c);
	            }
	        }
	        return builder.ToString();
	    }
	}
}
