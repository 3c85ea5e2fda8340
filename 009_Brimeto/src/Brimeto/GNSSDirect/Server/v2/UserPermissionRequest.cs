using System;

namespace Brimeto.GNSSDirect.Server.v2
{
	/// <summary>
	/// Tells the client that the user must allow or deny the request with this identifier.
	/// </summary>
	public class UserPermissionRequest
	{
		public Guid Identifier { get; set; }

		public RequestType Request { get; set; }

		/// <summary>
		/// The kind of change the request is about.
		/// </summary>
		public enum RequestType
		{
			None,
			Configuration,
			Operation
		}

		public UserPermissionRequest(Guid requestIdentifier, RequestType request)
		{
			Identifier = requestIdentifier;
			Request = request;
		}
	}
}
