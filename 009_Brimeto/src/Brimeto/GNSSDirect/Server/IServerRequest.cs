namespace Brimeto.GNSSDirect.Server
{
	/// <summary>
	/// Marks the requests a client sends to the server (authorization, connect, install option).
	/// </summary>
	public interface IServerRequest
	{
	}
}
