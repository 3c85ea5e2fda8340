/*
 * Parses authorization requests from raw bytes and frames authorization responses and other system
 * packets, alongside two small holders that pair a receiver operation with an active flag. The
 * parser reads its fields in sequence through one shared index. Every converter method that
 * catches an exception logs it and rethrows it.
 */
using System;
using System.IO;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.v1;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.GNSS.Engine;


/// <summary>
/// The private setters mean the operation and flag are set only by the constructor and never change
/// afterwards.
/// </summary>
class ReceiverOperationRequest
{
    public IReceiverOperation Operation { get; private set; }

    public bool IsActive { get; private set; }

    public ReceiverOperationRequest(IReceiverOperation operation, bool isActive)
    {
        this.Operation = operation;
        this.IsActive = isActive;
    }
}

/// <summary>
/// Carries the same two values as ReceiverOperationRequest and is equally fixed after construction.
/// </summary>
class ReceiverOperationReply
{
    public bool IsActive { get; private set; }

    public IReceiverOperation Operation { get; private set; }

    public ReceiverOperationReply(IReceiverOperation operation, bool isActive)
    {
        this.Operation = operation;
        this.IsActive = isActive;
    }
}

class AuthorizationPacketConverter2 : PacketConverterBase
{
    /// <summary>
    /// The version handed to the base constructor, and so part of how this converter frames its
    /// packets.
    /// </summary>
    private static byte ApiVersion => 1;

    public AuthorizationPacketConverter2() : base(ApiVersion)
    {

    }

    public virtual AuthorizationRequest ParseAuthorizationInfo(byte[] data)
    {
        CheckArgument(data);
        try
        {
            // nextIndex is passed by ref, so each read moves it past the field it consumed. The
            // three reads must stay in this order: GUID, response string, then id.
            int nextIndex = 0;
            //Retrieve the unique identifier
            Guid clientGuid = ByteAccessor.GetGuid(data, ref nextIndex);

            //Retrieve string which indicates if the connection is authorized.
            string Response = ByteAccessor.GetStringTwoByteCount(data, ref nextIndex);

            string id = ByteAccessor.GetStringTwoByteCount(data, ref nextIndex);
            return new AuthorizationRequest(new AuthorizationInfo(clientGuid, Response, id));
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(AuthorizationPacketConverter2)).Error(ex.Message, ex);
            // A bare throw rethrows the original exception with its stack trace after logging, so
            // callers still see the failure.
            throw;
        }
    }

    public virtual byte[] ToPacket(SystemPacketID id)
    {
        try
        {
            //Return the value of creating a packet
            return PacketFramer.CreatePacket((ushort)id, _apiVersion);
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(AuthorizationPacketConverter2)).Error(ex.Message, ex);
            throw;
        }
    }

    public virtual byte[] ToPacket(SystemPacketID id, byte[] data)
    {
        //return value of creating a packet with data
        return base.ToPacket((ushort)id, data);
    }

    public virtual byte[] ToPacket(AuthorizationResponse dataObject)
    {
        //Check to see if the object passed is empty
        CheckArgument(dataObject);
        try
        {
            // ToArray copies the stream's contents before the using block disposes the stream, so
            // returning from inside the block is fine.
            using (MemoryStream writeStream = new MemoryStream())
            {
                //Write the response of the packet
                StreamAccessor.Write(writeStream, (byte)dataObject.Response);

                // Return the data
                return ToPacket(SystemPacketID.AuthorizationResponse,
                    writeStream.ToArray());
            }
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(AuthorizationPacketConverter2)).Error(ex.Message, ex);
            throw;
        }
    }
}
