/*
 * Event data for a settings change, holding the list of setting keys that changed; the single-key
 * constructor wraps one key in a one-element list.
 */
using System;
using System.Collections.Generic;
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public class SettingsChangedEventArgs : EventArgs
	{
		private List<string> _changedKeys;

		public List<string> ChangedKeys
		{
			get
			{
				return _changedKeys;
			}
			private set
			{
				_changedKeys = value;
			}
		}

		public SettingsChangedEventArgs(string changedKey)
		{
			ChangedKeys = new List<string>(1);
			ChangedKeys.Add(changedKey);
		}

		public SettingsChangedEventArgs(List<string> changedKeys)
		{
			ChangedKeys = changedKeys;
		}
	}
}
