/*
 * Turns connection URIs or parsed parameter dictionaries into Bluetooth connections, canonical
 * identifier URIs and display names. Every path reads "macid" first and falls back to "host", then
 * swaps dashes for colons and upper-cases the value. Create hands that value to the injected
 * device catalog, which builds the device that opens the connection. ToIdentifier also checks it
 * against the MAC pattern built in the constructor. The static scheme shared by all instances
 * accepts "bluetooth" and "bth".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;

namespace Brimeto.PacificBay.Connections.Bluetooth
{
    public class BluetoothConnectionFactory : IConnectionFactory, IConnectionScheme
    {
        private readonly IDeviceCatalog _deviceCatalog;

        /// <summary>
        /// Built once per instance in the constructor; only ToIdentifier uses it.
        /// </summary>
        private Regex _macAddressPattern;

        private static ConnectionScheme _scheme = new ConnectionScheme(new[] { "bluetooth", "bth" });

        public static ConnectionScheme Scheme
        {
            get { return _scheme; }
        }

        public IEnumerable<string> SupportedSchemes
        {
            get
            {
                return _scheme.SupportedSchemes;
            }
        }

        public string DefaultScheme
        {
            get
            {
                return _scheme.DefaultScheme;
            }
        }

        public BluetoothConnectionFactory(IDeviceCatalog deviceCatalog)
        {
            _deviceCatalog = deviceCatalog;
            // Only lower-case digits are listed; the IgnoreCase option below lets upper-case input
            // match too.
            const string hex = "[0123456789abcdef]";
            // The doubled braces survive formatting as the quantifier {2}, so each named group a
            // to f matches exactly two hex digits, e.g. "0a1b2c3d4e5f".
            var groupedMacId = string.Format(CultureInfo.InvariantCulture,
                "(?<a>{0}{{2}})(?<b>{0}{{2}})(?<c>{0}{{2}})(?<d>{0}{{2}})(?<e>{0}{{2}})(?<f>{0}{{2}})",
                hex);
            // Dotted form in three four-digit blocks, e.g. "0a1b.2c3d.4e5f".
            var ciscoGroupedMacId = string.Format(CultureInfo.InvariantCulture,
                "(?<a>{0}{{2}})(?<b>{0}{{2}})\\.(?<c>{0}{{2}})(?<d>{0}{{2}})\\.(?<e>{0}{{2}})(?<f>{0}{{2}})",
                hex);
            var dashGroupedMacId = string.Format(CultureInfo.InvariantCulture,
                "(?<a>{0}{{2}})-(?<b>{0}{{2}})-(?<c>{0}{{2}})-(?<d>{0}{{2}})-(?<e>{0}{{2}})-(?<f>{0}{{2}})",
                hex);
            var standardMacId = string.Format(CultureInfo.InvariantCulture,
                "(?<a>{0}{{2}}):(?<b>{0}{{2}}):(?<c>{0}{{2}}):(?<d>{0}{{2}}):(?<e>{0}{{2}}):(?<f>{0}{{2}})",
                hex);

            // Anchored at both ends, so the whole string must be one of the four forms.
            // ExplicitCapture keeps only the named groups.
            _macAddressPattern = new Regex(
                "^((" + ciscoGroupedMacId + ")|(" + dashGroupedMacId + ")|(" + standardMacId + ")|(" +
                groupedMacId + "))$", ( RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture |
                RegexOptions.IgnoreCase));
        }

        public IConnection Create(Uri connectionUri)
        {
            // Parses the URI into the same dictionary form and reuses the dictionary overload.
            return Create(UriParameters.Parse(connectionUri));
        }

        public IConnection Create(IDictionary<string, string> uriParameters)
        {
            var device = ResolveParameters(uriParameters);
            return device.Create();
        }

        public Uri ToIdentifier(Uri connectionUri)
        {
            // Rejects URIs whose scheme the shared scheme object does not accept before any
            // parameter is read.
            if (!_scheme.IsValid(connectionUri))
            {
                throw new UriFormatException("Expected scheme to be 'bth' or 'bluetooth'.");
            }

            return ToIdentifier(UriParameters.Parse(connectionUri));
        }

        public Uri ToIdentifier(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
            {
                throw new ArgumentNullException();
            }

            string identifier;

            // When both keys are present, "macid" wins.
            if (uriParameters.ContainsKey("macid"))
            {
                identifier = uriParameters["macid"];
            }
            else if (uriParameters.ContainsKey("host"))
            {
                identifier = uriParameters["host"];
            }
            else
            {
                throw new UriFormatException("Mandatory parameter is missing from Uri.");
            }

            // Example: "0a-1b-2c-3d-4e-5f" becomes "0A:1B:2C:3D:4E:5F", which then matches the
            // colon-separated form.
            identifier = identifier.Replace('-', ':').ToUpper(CultureInfo.InvariantCulture);

            if (!_macAddressPattern.Match(identifier).Success)
            {
                throw new UriFormatException("Bluetooth ID doesn't conform to Bluetooth MAC address.");
            }

            // The result always uses the default scheme, so "bth" and "bluetooth" inputs naming
            // the same device give the same identifier.
            return new Uri(DefaultScheme + ":///macid:" + identifier);
        }

        /// <summary>
        /// Normalises the identifier like the other methods but does not validate it against the
        /// MAC pattern.
        /// </summary>
        public string FriendlyName(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
            {
                throw new ArgumentNullException("");
            }

            string identifier = null;
            if (uriParameters.ContainsKey("macid"))
            {
                identifier = uriParameters["macid"];
            }
            else if (uriParameters.ContainsKey("host"))
            {
                identifier = uriParameters["host"];
            }
            else
            {
                throw new ArgumentException("Mandatory parameter is missing.");
            }

            identifier = identifier.Replace('-', ':').ToUpper(CultureInfo.InvariantCulture);

            return "Bluetooth GNSS (" + identifier + ")";
        }

        /// <summary>
        /// Shared by both Create overloads. The catalog receives the normalised identifier without
        /// the MAC pattern check that ToIdentifier applies.
        /// </summary>
        private ISupportedDevice ResolveParameters(IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
            {
                throw new ArgumentNullException();
            }

            string identifier;

            if (uriParameters.ContainsKey("macid"))
            {
                identifier = uriParameters["macid"];
            }
            else if (uriParameters.ContainsKey("host"))
            {
                identifier = uriParameters["host"];
            }
            else
            {
                throw new ArgumentException("Mandatory parameter is missing.");
            }

            identifier = identifier.Replace('-', ':').ToUpper(CultureInfo.InvariantCulture);

            return _deviceCatalog.Create(identifier);
        }
    }
}
