/*
 * Builds the exact byte sequence that ValidateAuthorization.VerifyResult checks an RSA signature
 * against. The fields are written in this order: product ID, app ID, app name with a count prefix
 * written by WriteOneByteCount, and then the encoded values if there are any.
 */
using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Authorization.v2
{
    public static class CredentialData
    {
        public static byte[] Generate(
          Guid productID,
          Guid appID,
          string appName,
          byte[] encodedValuesData)
        {
            // A null result here makes signature verification fail, because VerifyData rejects a
            // null buffer.
            if (productID == Guid.Empty || appID == Guid.Empty)
                return (byte[])null;
            if (string.IsNullOrEmpty(appName))
                return (byte[])null;
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            memoryStream.Write(productID);
            memoryStream.Write(appID);
            memoryStream.WriteOneByteCount(appName);
            // Null and empty value data add nothing, so both produce the same bytes and the same
            // signed data.
            if (encodedValuesData != null && encodedValuesData.Length != 0)
                memoryStream.Write(encodedValuesData);
            byte[] buffer = memoryStream.ToArray();
            // The bytes are copied into a separate array before the stream is disposed, so the
            // caller gets an array the stream no longer holds.
            byte[] numArray = new byte[buffer.Length];
            Array.Copy((Array)buffer, (Array)numArray, buffer.Length);
            buffer = (byte[])null;
            memoryStream.Dispose();
            memoryStream = (System.IO.MemoryStream)null;
            return numArray;
        }
    }
}
