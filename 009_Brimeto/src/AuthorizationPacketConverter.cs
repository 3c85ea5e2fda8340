using System;
using System.Linq;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.v2;
using Brimeto.PacificBay.Core;

#region System.Command messages
/// <summary>
/// This method is used to send the User information to the caller as confromation of the authorization.
/// VERSION INTRODUCED : V2
/// </summary>
internal class AuthorizationPacketConverter : PacketConverterBase
{
    private static byte VERSION
    {
        get { return 2; }
    }

    #region Constructor / Destructor
    /// <summary>
    /// Every packet built by this converter is stamped with protocol version 2.
    /// </summary>
    public AuthorizationPacketConverter() : base(VERSION) { }
    #endregion

    /// <summary>
    /// Converts to authorization info packet data.
    /// </summary>
    /// <param name="data">The data to convert.</param>
    public virtual AuthorizationRequest ReadAuthorizationInfo(byte[] data)
    {
        // Null input is rejected before parsing starts.
        CheckArgument(data);

        try
        {
            int i = 0;
            // The offset is shared and advanced by each read, so the field order guid, name,
            // display name must match what the client writes.
            Guid id = data.GetGuid(ref i);
            // Each string is prefixed by a two-byte count, so a name longer than that count can
            // hold cannot be carried.
            string name = data.GetStringTwoByteCount(ref i);
            string displayName = data.GetStringTwoByteCount(ref i);
            return new AuthorizationRequest(new Brimeto.PacificBay.Authorization.Core.AuthorizationInfo(id, name, displayName));
        }
        catch (Exception ex)
        {
            // Parse failures are logged here and rethrown unchanged, so callers still see the
            // original exception.
            Brimeto.Logging.Log.Instance(typeof(AuthorizationPacketConverter)).Error(ex.Message, ex);
            throw;
        }
    }

    #region Serialization

    /// <summary>
    /// Build the packet from the preamble and the data.
    /// </summary>
    /// <param name="id">The version one packet provided by this object.</param>
    /// <returns>The raw packet.</returns>
    public virtual byte[] ToPacket(SystemPacketID id)
    {
        try
        {
            // Builds a packet with no payload, carrying only the packet id and this converter's
            // API version.
            return PacketFramer.CreatePacket((UInt16)(id), _apiVersion);
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(AuthorizationPacketConverter)).Error(ex.Message, ex);
            throw;
        }
    }

    /// <summary>
    /// Build the packet from the preamble and the data.
    /// </summary>
    /// <param name="id">The version one packet provided by this object.</param>
    /// <param name="data">The payload sent to or received from the client.</param>
    /// <returns>The raw packet.</returns>
    public virtual byte[] ToPacket(SystemPacketID id, byte[] data)
    {
        return base.ToPacket((UInt16)(id), data);
    }

    /// <summary>
    /// Return a byte array including the header for this comment.
    /// </summary>
    /// <param name="dataObject">The authorization response.</param>
    /// <returns>The byte array.</returns>
    public virtual byte[] ToPacket(AuthorizationResponse dataObject)
    {
        CheckArgument(dataObject);

        try
        {
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                // The response is sent as a single byte, so its values must fit in one byte.
                stream.Write((byte)dataObject.Response);
                // The payload is copied out before the stream is disposed.
                return this.ToPacket(SystemPacketID.AuthorizationResponse, stream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Brimeto.Logging.Log.Instance(typeof(AuthorizationPacketConverter)).Error(ex.Message, ex);
            throw;
        }
    }

    #endregion serialization
}
#endregion
