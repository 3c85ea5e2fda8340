using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirectServer;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Connections.GNSS.Internal;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Connections.Replay;
using Brimeto.PacificBay.Connections.Serial;
using TinyIoC;
using Xunit;

namespace Brimeto.Tests
{
	/// <summary>
	/// The GNSS Direct service's start (GNSSDirectServer): the service it starts answers a client on
	/// the end point it prints, and every connection kind it registers maps to its factories.
	/// </summary>
	public class ServiceStartTests
	{
		[Fact]
		public void TheStartedServiceAnswersAClientOnThePrintedEndPoint()
		{
			var output = new StringWriter();
			using (var service = new GNSSDirectService(Path.GetTempPath(), "wpfSpecialAppInvoker.exe", output))
			{
				service.Start();

				IPEndPoint endPoint = Regex.Matches(output.ToString(), @"\(end point (.+)\)").Select(m => IPEndPoint.Parse(m.Groups[1].Value)).Single(e => e.AddressFamily == AddressFamily.InterNetwork);
				ServiceTests.Ping(endPoint);
				ServiceTests.AssertRefused(endPoint);
			}
		}

		[Theory]
		[InlineData("tcp://localhost:1", typeof(NetworkConnectionFactory))]
		[InlineData("udp://localhost:1", typeof(NetworkConnectionFactory))]
		[InlineData("serial:///port:COM1", typeof(SerialConnectionFactory))]
		[InlineData("replay:///name:receiver.gnss", typeof(GNSSReplayConnectionFactory))]
		[InlineData("bluetooth:///macid:00:11:22:33:44:55", typeof(BluetoothConnectionFactory))]
		[InlineData("internal:///", typeof(InternalGNSSConnectionFactory))]
		[InlineData("module:///bay:1", typeof(ModuleManagerConnectionFactory))]
		public void EachRegisteredSchemeMapsToItsConnectionFactoryAndTheLicensedEngineFactory(string uri, Type connectionFactory)
		{
			var mapper = GNSSDirectService.CreateSchemeMapper(new TinyIoCContainer());

			mapper.Get(new Uri(uri), out IConnectionFactory connections, out ILicensedGNSSEngineFactory engines, out bool shared);

			Assert.IsType(connectionFactory, connections);
			Assert.IsType<LicensedDefaultGNSSEngineFactory>(engines);
			Assert.True(shared);
		}
	}
}
