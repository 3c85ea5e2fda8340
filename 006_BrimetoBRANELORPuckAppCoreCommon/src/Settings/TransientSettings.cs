/*
 * Holds the current connection details and whether a GNSS replay file is recorded, each set
 * through SettingsBase.SetProperty with its property name. Clone returns a new instance whose copy
 * constructor assigns both values through those same setters.
 */
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
	public class TransientSettings : SettingsBase
	{
		private ConnectionInfo _connectionInfo;

		private bool _recordGNSSReplayFile;

		public ConnectionInfo ConnectionInfo
		{
			get
			{
				return _connectionInfo;
			}
			set
			{
				SetProperty(ref _connectionInfo, value, "ConnectionInfo");
			}
		}

		public bool RecordGNSSReplayFile
		{
			get
			{
				return _recordGNSSReplayFile;
			}
			set
			{
				SetProperty(ref _recordGNSSReplayFile, value, "RecordGNSSReplayFile");
			}
		}

		public TransientSettings()
		{
		}

		public TransientSettings(TransientSettings other)
		{
			ConnectionInfo = other.ConnectionInfo;
			RecordGNSSReplayFile = other.RecordGNSSReplayFile;
		}

		public TransientSettings Clone()
		{
			return new TransientSettings(this);
		}
	}
}
