// Small stand-in for the Brimeto.Empower module-bay manager (hardware: the module bays of a
// rugged tablet), written from this program's calls (019's ModuleManagerConnectionFactory and
// ModuleBayGNSSReceiverMonitor). It has no bays until its caller gives them: SetModuleBays sets
// how many bays there are (the API is available while there is at least one), and SetModule
// puts a module with its properties into a bay.
using System;
using System.Collections.Generic;
using Brimeto.Empower.Common;

namespace Brimeto.Empower.Manager
{
	public class ModuleManager : IDisposable
	{
		private static readonly ModuleManager _instance = new ModuleManager();

		private readonly object _sync = new object();
		private readonly List<IModuleStatus> _statuses = new List<IModuleStatus>();
		private readonly List<Dictionary<string, string>> _properties = new List<Dictionary<string, string>>();

		public static ModuleManager Instance => _instance;

		public event EventHandler APIAvailable;
		public event EventHandler APIUnavailable;
		public event EventHandler<StatusChangedEventArgs> StatusChanged;
		public event EventHandler<PropertiesChangeEventArgs> PropertiesChanged;

		public uint ModuleBayCount
		{
			get { lock (_sync) return (uint)_statuses.Count; }
		}

		public bool IsAPIAvailable()
		{
			return ModuleBayCount > 0;
		}

		public IModuleStatus GetModuleStatus(uint bayIndex)
		{
			lock (_sync)
				return _statuses[(int)bayIndex];
		}

		/// <summary>
		/// A copy of the bay's module properties; empty for an empty bay.
		/// </summary>
		public Dictionary<string, string> GetProperties(uint bayIndex)
		{
			lock (_sync)
				return new Dictionary<string, string>(_properties[(int)bayIndex]);
		}

		/// <summary>
		/// Sets the number of bays, all empty, and raises APIAvailable (or APIUnavailable for none).
		/// </summary>
		public void SetModuleBays(uint count)
		{
			lock (_sync)
			{
				_statuses.Clear();
				_properties.Clear();
				for (uint index = 0; index < count; index++)
				{
					_statuses.Add(new ModuleStatus { ModuleBayIndex = index });
					_properties.Add(new Dictionary<string, string>());
				}
			}
			if (count > 0)
				APIAvailable?.Invoke(this, EventArgs.Empty);
			else
				APIUnavailable?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Puts a module (status and properties) into a bay, or empties it with nulls, and raises
		/// StatusChanged and PropertiesChanged.
		/// </summary>
		public void SetModule(uint bayIndex, ModuleUsbDetails usbDetails, Dictionary<string, string> properties)
		{
			var status = new ModuleStatus
			{
				ModuleBayIndex = bayIndex,
				Ready = usbDetails != null,
				UsbDetails = usbDetails != null ? new List<IModuleUsbDetails> { usbDetails } : null
			};
			lock (_sync)
			{
				_statuses[(int)bayIndex] = status;
				_properties[(int)bayIndex] = new Dictionary<string, string>(properties ?? new Dictionary<string, string>());
			}
			StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
			PropertiesChanged?.Invoke(this, new PropertiesChangeEventArgs());
		}

		/// <summary>
		/// The monitor disposes the manager when it stops; the shared instance stays usable.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
