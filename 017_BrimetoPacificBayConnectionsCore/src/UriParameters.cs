/*
 * Turns a URI into a name-to-value map of its scheme, host, optional port and the ';'-separated
 * elements of its path.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.Connections.Core
{
    public static class UriParameters
    {
        public static IDictionary<string, string> Parse(Uri uri)
        {
            string absolutePath = uri.AbsolutePath;
            // An empty path returns null rather than an empty map.
            if (string.IsNullOrEmpty(absolutePath))
            {
                return null;
            }

            if (absolutePath.StartsWith("/"))
            {
                absolutePath = absolutePath.Substring(1);
            }
            if (absolutePath.EndsWith("/"))
            {
                absolutePath = absolutePath.Substring(0, absolutePath.Length - 1);
            }

            IDictionary<string, string> parameters = new IndexedDictionary<string, string>();
            parameters["scheme"] = uri.Scheme;
            parameters["host"] = uri.Host;
            // Port is -1 when the URI gives none, so "port" is then left out.
            if (uri.Port != -1)
            {
                parameters["port"] = $"{uri.Port}";
            }

            string[] elements = absolutePath.Split(';');
            string[] nameValue = null;
            int unnamedCount = 0;
            foreach (string element in elements)
            {
                if (string.IsNullOrEmpty(element))
                {
                    continue;
                }

                // Only the first two ':' parts are used, so "a:b:c" yields a=b and drops c.
                nameValue = element.Split(':');
                if (nameValue == null || nameValue.Length == 0)
                {
                    continue;
                }
                if (nameValue.Length == 1)
                {
                    // Unnamed values are numbered from 1 in order of appearance; empty elements
                    // were skipped above and take no number.
                    unnamedCount += 1;
                    string value = nameValue[0];
                    if (!string.IsNullOrEmpty(value))
                    {
                        parameters[$"#{unnamedCount}"] = Uri.UnescapeDataString(value);
                    }
                }
                else
                {
                    // Names are lowercased but not unescaped, and a later duplicate name
                    // overwrites the earlier value.
                    parameters[nameValue[0].ToLowerInvariant()] = Uri.UnescapeDataString(nameValue[1]);
                }
            }

            return parameters;
        }
    }
}
