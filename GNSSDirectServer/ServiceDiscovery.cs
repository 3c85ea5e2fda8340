using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.Security;
using System.Text;
using Brimeto.Logging;

namespace Brimeto.GNSSDirectServer
{
	/// <summary>
	/// Writes where the service listens into the named shared memory that the client's
	/// GNSSDirectServiceLocator reads: an Int32 byte count, then
	/// <c>&lt;service&gt;&lt;ipv4&gt;…&lt;/ipv4&gt;&lt;ipv6&gt;…&lt;/ipv6&gt;&lt;/service&gt;</c>. Named shared
	/// memory is Windows-only: elsewhere the write fails, is logged, and the service goes on.
	/// </summary>
	internal sealed class ServiceDiscovery : IDisposable
	{
		private const string MapName = @"Global\E9A3BD67-99A6-4BB9-A791-8D66619AD1F5";

		// Kept open while the service runs: the record goes when its last handle closes.
		private MemoryMappedFile _map;

		public void Publish(IEnumerable<KeyValuePair<AddressFamily, Uri>> uris)
		{
			var xml = new StringBuilder("<service>");
			foreach (KeyValuePair<AddressFamily, Uri> uri in uris)
			{
				string element = uri.Key == AddressFamily.InterNetworkV6 ? "ipv6" : "ipv4";
				xml.AppendFormat("<{0}>{1}</{0}>", element, SecurityElement.Escape(uri.Value.OriginalString));
			}
			xml.Append("</service>");
			byte[] data = Encoding.UTF8.GetBytes(xml.ToString());

			Dispose();
			try
			{
				_map = Create(sizeof(int) + data.Length);
				using (MemoryMappedViewAccessor accessor = _map.CreateViewAccessor())
				{
					accessor.Write(0, data.Length);
					accessor.WriteArray(sizeof(int), data, 0, data.Length);
				}
			}
			catch (Exception ex)
			{
				Dispose();
				Log.Instance(this).WarnFormat("Service discovery record not written ({0}: {1})", ex.GetType().Name, ex.Message);
			}
		}

		private static MemoryMappedFile Create(long capacity)
		{
			try
			{
				return MemoryMappedFile.CreateNew(MapName, capacity);
			}
			catch (UnauthorizedAccessException)
			{
				// A global name needs a service's privilege; the locator also looks under the name
				// without the Global prefix.
				return MemoryMappedFile.CreateNew(MapName.Split('\\')[1], capacity);
			}
		}

		public void Dispose()
		{
			_map?.Dispose();
			_map = null;
		}
	}
}
