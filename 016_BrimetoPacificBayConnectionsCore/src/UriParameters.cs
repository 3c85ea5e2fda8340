/*
 * Turns a URI into a key/value map holding scheme, host and, unless Uri.Port is -1, port. The path
 * is trimmed of its outer slashes and split on ';'. A name:value item is stored under the
 * lowercased name, and a bare item is stored as #1, #2 and so on. Values are unescaped.
 */
using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Core
{
	public static class UriParameters
	{
		public static IDictionary<string, string> Parse(Uri uri)
		{
			var path = uri.AbsolutePath;

			if (string.IsNullOrEmpty(path))
				return null;
			if (path.StartsWith("/"))
				path = path.Substring(1);
			if (path.EndsWith("/"))
				path = path.Substring(0, path.Length - 1);

			IDictionary<string, string> results = new IndexedDictionary<string, string>();

			results["scheme"] = uri.Scheme;
			results["host"] = uri.Host;
			if (uri.Port != -1)
				results["port"] = $"{uri.Port}";

			// For the path /COM3;baud:9600/ this gives #1 = COM3 and baud = 9600. For a:b:c only b
			// is kept, under the key a.
			var parts =  path.Split(';');
			var argPart = (string[])null;
			var argNum = 0;
			foreach (var part in parts)
			{
				if (string.IsNullOrEmpty(part))
					continue;
				argPart = part.Split(':');
				if ((argPart == null) || (argPart.Length == 0))
					continue;

				if (argPart.Length == 1)
				{
					++argNum;
					var value = argPart[0];
					if (!string.IsNullOrEmpty(value))
						results[$"#{argNum}"] = Uri.UnescapeDataString(value);
					continue;
				}
				results[argPart[0].ToLowerInvariant()] = Uri.UnescapeDataString(argPart[1]);
			}
			return results;
		}
	}
}
