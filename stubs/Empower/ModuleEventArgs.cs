// Small stand-in for the Brimeto.Empower module-bay API (hardware): the event arguments that
// ModuleManager raises when a bay's state or a module's properties change.
using System;

namespace Brimeto.Empower.Common
{
	public class StatusChangedEventArgs : EventArgs
	{
		public StatusChangedEventArgs(IModuleStatus status)
		{
			Status = status;
		}

		public IModuleStatus Status { get; private set; }
	}

	public class PropertiesChangeEventArgs : EventArgs
	{
	}
}
