using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Connections.GNSS.Internal;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Connections.Replay;
using Brimeto.PacificBay.Connections.Serial;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.GNSS.System.Protocols.DCOL;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX;
using TinyIoC;

namespace Brimeto.GNSSDirectServer
{
	/// <summary>
	/// The GNSS Direct service as its start puts it together: each connection kind mapped to its
	/// connection factory and to the licensed engine factory (UBX and DCOL receivers), the engine
	/// manager and the listening host. It prints where the host listens, writes that for discovery
	/// and hands user permission requests to the permission helper.
	/// </summary>
	public sealed class GNSSDirectService : IDisposable
	{
		private readonly TextWriter _output;
		private readonly GNSSEngineManager _manager;
		private readonly ShareableAPIHost _host;
		private readonly ServiceDiscovery _discovery = new ServiceDiscovery();
		private readonly ManualResetEventSlim _listening = new ManualResetEventSlim();

		/// <param name="dataFolder">The engines' data folder (replay recordings).</param>
		/// <param name="helperPath">The permission helper, wpfSpecialAppInvoker.exe.</param>
		/// <param name="output">Where the listening end points are printed.</param>
		public GNSSDirectService(string dataFolder, string helperPath, TextWriter output)
		{
			_output = output;
			_manager = new GNSSEngineManager(CreateSchemeMapper(new TinyIoCContainer())) { GNSSDataFolder = dataFolder };
			_host = new ShareableAPIHost(_manager, true);
			_host.ServiceUrisChanged += OnServiceUrisChanged;
			_host.UserPermissionRequired += new UserPermissionPrompt(_manager, helperPath).Ask;
		}

		/// <summary>
		/// Maps the schemes of every connection kind the library holds to its connection factory and
		/// the licensed engine factory; the receivers are shared between clients.
		/// </summary>
		public static SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool> CreateSchemeMapper(TinyIoCContainer container)
		{
			container.Register(new GNSSProtocolCollection { new UBXProtocol(), new DCOLProtocol() });
			// The Bluetooth factory finds devices through the catalog, made when first needed; the
			// service keeps no device names, so it has no metadata.
			var catalog = new Lazy<IDeviceCatalog>(() => new BluetoothManagement(null));
			container.Register<IDeviceCatalog>((c, parameters) => catalog.Value);
			var mapper = new SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool>(container);
			Type engines = typeof(LicensedDefaultGNSSEngineFactory);
			mapper.AddScheme(NetworkConnectionFactory.Scheme, typeof(NetworkConnectionFactory), engines, true);
			mapper.AddScheme(SerialConnectionFactory.Scheme, typeof(SerialConnectionFactory), engines, true);
			mapper.AddScheme(GNSSReplayConnectionFactory.Scheme, typeof(GNSSReplayConnectionFactory), engines, true);
			mapper.AddScheme(BluetoothConnectionFactory.Scheme, typeof(BluetoothConnectionFactory), engines, true);
			mapper.AddScheme(InternalGNSSConnectionFactory.Scheme, typeof(InternalGNSSConnectionFactory), engines, true);
			mapper.AddScheme(ModuleManagerConnectionFactory.Scheme, typeof(ModuleManagerConnectionFactory), engines, true);
			return mapper;
		}

		/// <summary>
		/// Starts the host and waits (a few seconds at most) until it has printed where it listens.
		/// </summary>
		public void Start()
		{
			_host.Start();
			_listening.Wait(TimeSpan.FromSeconds(5));
		}

		private void OnServiceUrisChanged(IEnumerable<KeyValuePair<AddressFamily, Uri>> uris)
		{
			foreach (KeyValuePair<AddressFamily, Uri> uri in uris)
			{
				IPEndPoint endPoint = EndPointOf(uri.Value.OriginalString);
				_output.WriteLine("Listening ({0}): {1} (end point {2})", uri.Key, uri.Value.OriginalString, endPoint);
			}
			_discovery.Publish(uris);
			_listening.Set();
		}

		/// <summary>
		/// A published URI is the listener's prefix (a hidden string) followed by its end point: the
		/// longest tail after a ':' or '/' that reads as an end point.
		/// </summary>
		private static IPEndPoint EndPointOf(string uri)
		{
			for (int i = 0; i < uri.Length; i++)
			{
				if ((uri[i] == ':' || uri[i] == '/') && IPEndPoint.TryParse(uri.Substring(i + 1), out IPEndPoint endPoint))
					return endPoint;
			}
			return null;
		}

		/// <summary>
		/// Stops the host (and with it the clients' sessions), then the engine manager and the
		/// discovery record.
		/// </summary>
		public void Dispose()
		{
			_host.Dispose();
			_manager.Dispose();
			_discovery.Dispose();
			_listening.Dispose();
		}
	}
}
