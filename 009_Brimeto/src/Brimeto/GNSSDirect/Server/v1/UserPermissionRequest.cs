using System;

namespace Brimeto.GNSSDirect.Server.v1
{	/// <summary>
	/// Represents a Request object that identifies the cleanup of a specific Permission with related to a user operation. 
	/// </summary>
	public class UserPermissionRequest
	{	/// <summary>
		/// Request identifier
		/// </summary>
        public Guid Identifier { get; set; }

		/// <summary>
		/// Request type
		/// </summary>
        public RequestType Request { get; set; }

		/// <summary>
		/// Type of UserOperation this request identifier belongs to.
		/// </summary>
		public enum RequestType
		{	/// <summary>
			/// No specific operation.
			/// </summary>
			None,

			/// <summary>
			/// Configuration application operations. 
			/// </summary>
			Configuration,

			/// <summary>
			/// Runtime operations. 
			/// </summary>
			Operation
		}

        /// <summary>
        /// Parameterless constructor leaves Identifier as Guid.Empty and Request as None until the
        /// properties are set.
        /// </summary>
        public UserPermissionRequest()
        { }

        /// <summary>
        /// Ties a permission cleanup to one request identifier and to the kind of user operation,
        /// configuration or runtime, it belongs to.
        /// </summary>
        public UserPermissionRequest(Guid requestIdentifier, RequestType request)
        { 
            Identifier = requestIdentifier;
            Request = request;
        }
    }
}
