/*
 * Typed read and write helpers over an ISettingsStore, for derived settings classes to build on.
 * Getters fall back to a per-name entry in Defaults and otherwise to a zero or empty value.
 * Setters first read the current value back and write to the store only when it differs, then
 * raise SettingsChanged naming that one key. Ints and bools are passed to the store as typed
 * values, while doubles, enums and dates are written as invariant-culture strings, so each name
 * must be read with the getter that matches how it was written. Changing the file, clearing the
 * cache and saving are passed straight to the store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Logging;
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public partial class SettingsManagerBase
	{
		/// <summary>
		/// Set once by the constructor; every read, write, cache and file call goes through it.
		/// </summary>
		private readonly ISettingsStore _settingsStore = null;

		/// <summary>
		/// Per-name fallback values filled in by derived classes. Each entry's boxed type must
		/// match the getter used for that name (int, string, double, enum, or the matching List
		/// type), or the cast in that getter throws.
		/// </summary>
		private readonly Dictionary<string, object> _defaults = new Dictionary<string, object>();

		public event SettingsChangedEventHandler SettingsChanged;

		protected Dictionary<string, object> Defaults => _defaults;

		protected SettingsManagerBase(ISettingsStore store)
		{
			_settingsStore = store;
		}

		protected void ChangeSettingsFile(string settingsFilePath)
		{
			_settingsStore.ChangeSettingsFile(settingsFilePath);
		}

		protected void ClearValueCache()
		{
			_settingsStore.ClearValueCache();
		}

		protected virtual void SaveCache()
		{
			_settingsStore.SaveCache();
		}

		/// <summary>
		/// A null name is ignored and a null value is stored as an empty string. Because the
		/// comparison uses the value as read back, clearing a string that already reads as empty
		/// raises no event.
		/// </summary>
		protected void SetStringValue(string name, string value)
		{
			if (name == null)
			{
				return;
			}
			if (value == null)
			{
				value = string.Empty;
			}
			if (GetStringValue(name) != value)
			{
				_settingsStore.SetValue(name, value);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		/// <summary>
		/// The value is stored as UTC in the "s" pattern (yyyy-MM-ddTHH:mm:ss), so fractional
		/// seconds are dropped. Null is stored as an empty string, which GetDateTimeValue reads
		/// back as null.
		/// </summary>
		protected void SetDateTimeValue(string name, DateTime? value)
		{
			if (value.HasValue)
			{
				SetStringValue(name, value.Value.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture));
			}
			else
			{
				SetStringValue(name, string.Empty);
			}
		}

		protected void SetIntValue(string name, int value)
		{
			if (name != null)
			{
				int intValue = GetIntValue(name);
				if (intValue != value)
				{
					_settingsStore.SetValue(name, value);
					if (this.SettingsChanged != null)
					{
						this.SettingsChanged(this, new SettingsChangedEventArgs(name));
					}
				}
			}
		}

		protected void SetBoolValue(string name, bool value)
		{
			if (name != null)
			{
				bool boolValue = GetBoolValue(name);
				if (boolValue != value)
				{
					_settingsStore.SetValue(name, value);
					if (this.SettingsChanged != null)
					{
						this.SettingsChanged(this, new SettingsChangedEventArgs(name));
					}
				}
			}
		}

		protected void SetEnumValue(string name, object value)
		{
			if (name != null)
			{
				// value must not be null, because its runtime type selects the enum type used to
				// read the current value for the comparison.
				bool unchanged = GetEnumValue(name, value.GetType()).Equals(value);
				if (!unchanged)
				{
					_settingsStore.SetValue(name, value.ToString());
					if (this.SettingsChanged != null)
					{
						this.SettingsChanged(this, new SettingsChangedEventArgs(name));
					}
				}
			}
		}

		protected void SetDoubleValue(string name, double value)
		{
			if (name != null)
			{
				double doubleValue = GetDoubleValue(name);
				if (doubleValue != value)
				{
					_settingsStore.SetValue(name, value.ToString(CultureInfo.InvariantCulture));
					if (this.SettingsChanged != null)
					{
						this.SettingsChanged(this, new SettingsChangedEventArgs(name));
					}
				}
			}
		}

		protected int GetIntValue(string name)
		{
			int value = ((!_defaults.ContainsKey(name)) ? 0 : ((int)_defaults[name]));
			return _settingsStore.GetValue(name, value);
		}

		protected object GetEnumValue(string name, Type type)
		{
			string storedValue = _settingsStore.GetValue(name, "");
			object result = null;
			// Empty stored text gives the zero value of the enum type through Activator, whatever
			// Defaults holds. With no default registered, an unknown name makes Enum.Parse throw.
			// With a default registered, Enum.IsDefined matches names case-sensitively, so a
			// stored name that differs only in case keeps the default.
			if (!string.IsNullOrEmpty(storedValue))
			{
				if (!_defaults.ContainsKey(name))
				{
					result = Enum.Parse(type, storedValue, ignoreCase: true);
				}
				else
				{
					result = _defaults[name];
					if (Enum.IsDefined(type, storedValue))
					{
						result = Enum.Parse(type, storedValue, ignoreCase: true);
					}
				}
			}
			else
			{
				result = Activator.CreateInstance(type);
			}
			return result;
		}

		protected double GetDoubleValue(string name)
		{
			double defaultValue = 0.0;
			string storedValue = _settingsStore.GetValue(name, "");
			// The Defaults entry is used only when nothing is stored. Stored text that fails to
			// parse gives 0.0; for example, stored "abc" with a default of 2.5 yields 0.0.
			defaultValue = ((string.IsNullOrEmpty(storedValue) && _defaults.ContainsKey(name)) ? ((double)_defaults[name]) : 0.0);
			double result;
			if (string.IsNullOrEmpty(storedValue))
			{
				result = defaultValue;
			}
			else
			{
				try
				{
					result = double.Parse(storedValue, NumberStyles.Float, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					result = defaultValue;
				}
			}
			return result;
		}

		protected string GetStringValue(string name)
		{
			string defaultValue = ((!_defaults.ContainsKey(name)) ? string.Empty : ((string)_defaults[name]));
			return _settingsStore.GetValue(name, defaultValue);
		}

		protected DateTime? GetDateTimeValue(string name)
		{
			string stringValue = GetStringValue(name);
			if (string.IsNullOrEmpty(stringValue))
			{
				return null;
			}
			try
			{
				// AssumeUniversal reads the text as UTC, and the parsed result is converted to
				// local time. Text that cannot be parsed is logged at debug level and returned as
				// null.
				return DateTime.ParseExact(stringValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
			}
			catch (Exception ex)
			{
				Log.Instance<SettingsManagerBase>(this).Debug($"Error getting setting value {name}", ex);
				return null;
			}
		}

		protected List<string> GetStringArray(string name)
		{
			List<string> defaultValues = (_defaults.ContainsKey(name) ? ((List<string>)_defaults[name]) : new List<string>());
			// The store's result is wrapped in a new list, so callers can add to or remove from
			// the returned list without changing the store's list or the Defaults list.
			return new List<string>(_settingsStore.GetValues(name, defaultValues));
		}

		protected void SetStringArray(string name, List<string> values)
		{
			List<string> stringArray = GetStringArray(name);
			if (stringArray != values)
			{
				_settingsStore.SetValues(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		protected List<bool> GetBooleanArray(string name)
		{
			List<bool> defaultValues = (_defaults.ContainsKey(name) ? ((List<bool>)_defaults[name]) : new List<bool>());
			return new List<bool>(_settingsStore.GetValues(name, defaultValues));
		}

		protected void SetBooleanArray(string name, List<bool> values)
		{
			List<bool> booleanArray = GetBooleanArray(name);
			if (booleanArray != values)
			{
				_settingsStore.SetValues(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}

		protected List<int> GetIntegerArray(string name)
		{
			List<int> defaultValues = (_defaults.ContainsKey(name) ? ((List<int>)_defaults[name]) : new List<int>());
			return new List<int>(_settingsStore.GetValues(name, defaultValues));
		}

		protected void SetIntegerArray(string name, List<int> values)
		{
			List<int> integerArray = GetIntegerArray(name);
			if (integerArray != values)
			{
				_settingsStore.SetValues(name, values);
				if (this.SettingsChanged != null)
				{
					this.SettingsChanged(this, new SettingsChangedEventArgs(name));
				}
			}
		}
	}
}
