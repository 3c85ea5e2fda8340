/*
 * Holds a list of URI scheme names and an optional default, and answers whether a URI or a scheme
 * name is in the list. IsValid compares names ignoring case. Equals(string) and
 * Equals(ConnectionScheme) use List.Contains, which is case-sensitive. Two schemes count as equal
 * when they share at least one name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Brimeto.PacificBay.Connections.Core.Schemes
{
	public class ConnectionScheme : IConnectionScheme, IEquatable<string>
	{
		private readonly List<string> _schemes;

		public IEnumerable<string> SupportedSchemes => _schemes;

		public string DefaultScheme { get; private set; }
		public ConnectionScheme()
		{ }

		public ConnectionScheme(params string[] schemes)
		{
			if (schemes == null)
				throw new ArgumentNullException();

			_schemes = new List<string>(schemes);

			if (schemes.Length > 0)
				DefaultScheme = schemes[0];
		}

		/// <summary>
		/// DefaultScheme stays null when defaultIndex is not below the array length, for example
		/// index 3 with two names.
		/// </summary>
		public ConnectionScheme(string[] schemes, int defaultIndex)
		{
			if (schemes == null)
				throw new ArgumentNullException();

			_schemes = new List<string>(schemes);
			if (schemes.Length > defaultIndex)
				DefaultScheme = schemes[defaultIndex];
		}

		public ConnectionScheme(ICollection<string> schemes)
		{
			if (schemes == null)
				throw new ArgumentNullException();

			_schemes = new List<string>(schemes);
			if (schemes.Count > 0)
				DefaultScheme = schemes.First();
		}

		/// <summary>
		/// DefaultScheme is set only when the collection contains defaultScheme; otherwise it stays
		/// null.
		/// </summary>
		public ConnectionScheme(ICollection<string> schemes, string defaultScheme)
		{
			if (schemes == null)
				throw new ArgumentNullException();

			_schemes = new List<string>(schemes);
			if (schemes.Contains(defaultScheme))
				DefaultScheme = defaultScheme;
		}

		/// <summary>
		/// Compares only connectionUri.Scheme against each listed name, ignoring case, and stops at
		/// the first match.
		/// </summary>
		public bool IsValid(Uri connectionUri)
		{
			var valid = false;
			foreach (var scheme in _schemes)
			{
				if (string.Compare(scheme, connectionUri.Scheme, true) == 0)
				{
					valid = true;
					break;
				}
			}
			return valid;
		}

		public bool IsValid(string schemeName)
		{
			var valid = false;
			foreach (var scheme in _schemes)
			{
				if (string.Compare(scheme, schemeName, true) == 0)
				{
					valid = true;
					break;
				}
			}
			return valid;
		}

		public override bool Equals(object other)
		{
			var otherScheme = other as ConnectionScheme;
			return otherScheme != null && Equals(otherScheme);
		}

		public bool Equals(string other)
		{
			return _schemes.Contains(other);
		}

		/// <summary>
		/// Lowercases each of this instance's names with the invariant culture, then looks it up
		/// case-sensitively in the other instance's list. The first hit returns true.
		/// </summary>
		public bool Equals(ConnectionScheme other)
		{
			var equal = false;
			foreach (var scheme in _schemes)
			{
				if (other._schemes.Contains(scheme.ToLower(CultureInfo.InvariantCulture)))
				{
					equal = true;
					break;
				}
			}
			return equal;
		}

		public override int GetHashCode()
		{
			return 0;
		}
	}
}
