/*
 * Checks an authorization key and yields the feature values it carries. The Base64 key decodes to
 * three parts in order: a ushort-length block encrypted with RSA, an int count of plaintext bytes,
 * and AES-256-CBC ciphertext. The RSA block decrypts to the AES IV and key. The decrypted
 * plaintext holds a ushort-length signature followed by int-length encoded values. The signature
 * is checked with the embedded public key over CredentialData built from the product ID, app ID,
 * app name and values, and only then are the values parsed against the schema. Every failure is
 * logged and returned as false.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Brimeto.Logging;
using Brimeto.PacificBay.Authorization.Core.Crypto;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Data.XBO;

namespace Brimeto.PacificBay.Authorization.v2
{
    public class ValidateAuthorization
    {
        /// <summary>
        /// The array is empty, so IsDisabled returns false for every app ID until entries are
        /// added.
        /// </summary>
        private static readonly Guid[] m_disabledProducticguids = new Guid[0];

        public static bool Validate(
          XBOSchema schema,
          Guid productID,
          Guid appID,
          string appName,
          string authorizationKey,
          out XBODataSet validatedValues)
        {
            MemoryStream memoryStream = (MemoryStream)null;
            AesCryptoServiceProvider cryptoServiceProvider = (AesCryptoServiceProvider)null;
            ICryptoTransform cryptoTransform = (ICryptoTransform)null;
            CryptoStream cryptoStream = (CryptoStream)null;
            validatedValues = (XBODataSet)null;
            try
            {
                // productID is not tested here. An empty product ID makes CredentialData.Generate
                // return null, and VerifyResult then returns false.
                if (schema == null || appID == Guid.Empty || string.IsNullOrEmpty(appName) || authorizationKey == null)
                    return false;
                // Malformed Base64 throws FormatException, which the catch below turns into false.
                memoryStream = new MemoryStream(Convert.FromBase64String(authorizationKey));
                byte[] key;
                byte[] iv;
                // Decrypt consumes only the RSA block, leaving the stream positioned at the int
                // count.
                if (!ValidateAuthorization.Decrypt(memoryStream, out key, out iv))
                {
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                int num;
                // This count is the number of decrypted bytes to read from the CryptoStream, not
                // the length of the ciphertext.
                if (!memoryStream.Get(out num))
                {
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                // CreateDecryptor uses the key and IV bytes passed to it, so the effective key
                // length comes from the decrypted key block. A key of a length AES does not accept
                // throws, and the catch turns that into false.
                cryptoServiceProvider = new AesCryptoServiceProvider()
                {
                    KeySize = 256,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7
                };
                cryptoTransform = cryptoServiceProvider.CreateDecryptor(key, iv);
                // The CryptoStream reads the remaining ciphertext starting at the memory stream's
                // current position, just after the int count.
                cryptoStream = new CryptoStream((Stream)memoryStream, cryptoTransform, CryptoStreamMode.Read);
                byte[] buffer;
                if (!cryptoStream.Get(out buffer, num))
                {
                    cryptoStream = cryptoStream.Dispose<CryptoStream>();
                    cryptoTransform = cryptoTransform.Dispose<ICryptoTransform>();
                    cryptoServiceProvider = cryptoServiceProvider.Dispose<AesCryptoServiceProvider>();
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                // The disposal order runs from the outer stream inward: the crypto stream first,
                // then the transform, the provider, and finally the underlying memory stream.
                cryptoStream = cryptoStream.Dispose<CryptoStream>();
                cryptoTransform = cryptoTransform.Dispose<ICryptoTransform>();
                cryptoServiceProvider = cryptoServiceProvider.Dispose<AesCryptoServiceProvider>();
                memoryStream = memoryStream.Dispose<MemoryStream>();
                MemoryStream stream = new MemoryStream(buffer);
                byte[] signedBuffer;
                // The plaintext order matters: the signature is read first, and the encoded values
                // follow it.
                if (!ValidateAuthorization.GetSigned(stream, out signedBuffer))
                    return false;
                byte[] encodedValuesData;
                if (!ValidateAuthorization.GetEncodedValues(stream, out encodedValuesData))
                    return false;
                // The signature is checked before any values are parsed, so unsigned or altered
                // data never reaches XBODataReader.
                if (!ValidateAuthorization.VerifyResult(signedBuffer, productID, appID, appName, encodedValuesData))
                    return false;
                // A parse failure throws here and the catch returns false with validatedValues
                // still null. Values are assigned before the disabled check, so a disabled app
                // gets false even though the out parameter holds data.
                validatedValues = ValidateAuthorization.Validate(schema, encodedValuesData);
                if (ValidateAuthorization.IsDisabled(appID))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
                cryptoStream = cryptoStream.Dispose<CryptoStream>();
                cryptoTransform = cryptoTransform.Dispose<ICryptoTransform>();
                cryptoServiceProvider = cryptoServiceProvider.Dispose<AesCryptoServiceProvider>();
                memoryStream = memoryStream.Dispose<MemoryStream>();
            }
            // Reached only through the catch block; every successful or failing step inside the
            // try returns directly.
            return false;
        }

        /// <summary>
        /// Reads a ushort length and then that many bytes, and decrypts them with the embedded
        /// 4096-bit RSA private key. The decrypted bytes hold a one-byte IV length, the IV, a
        /// one-byte key length and the key. For example, a 16-byte IV and a 32-byte key take 1 + 16
        /// + 1 + 32 = 50 bytes.
        /// </summary>
        private static bool Decrypt(MemoryStream stream, out byte[] key, out byte[] iv)
        {
            RSACryptoServiceProvider cryptoServiceProvider = (RSACryptoServiceProvider)null;
            MemoryStream memoryStream = (MemoryStream)null;
            key = (byte[])null;
            iv = (byte[])null;
            try
            {
                ushort key1;
                if (!stream.Get(out key1))
                    return false;
                byte[] rgb;
                if (!stream.Get(out rgb, (int)key1))
                    return false;
                cryptoServiceProvider = new RSACryptoServiceProvider(4096);
                // Base64-decodes PrivateKeyBase64 and has AsnKeyParser turn it into RSA
                // parameters.
                RSAParameters rsaParameters = new AsnKeyParser(Convert.FromBase64String(RsaKeys.PrivateKeyBase64)).ParseRSAPrivateKey();
                cryptoServiceProvider.ImportParameters(rsaParameters);
                // Passing true selects OAEP padding. A block padded any other way makes Decrypt
                // throw CryptographicException, which the catch turns into false.
                byte[] data = cryptoServiceProvider.Decrypt(rgb, true);
                cryptoServiceProvider = cryptoServiceProvider.Dispose<RSACryptoServiceProvider>();
                memoryStream = new MemoryStream(data);
                byte num1;
                if (!memoryStream.Get(out num1))
                {
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                // Because each length is a single byte, the IV and the key can each be at most 255
                // bytes.
                if (!memoryStream.Get(out iv, (int)num1))
                {
                    key = (byte[])null;
                    iv = (byte[])null;
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                byte num3;
                if (!memoryStream.Get(out num3))
                {
                    key = (byte[])null;
                    iv = (byte[])null;
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                if (!memoryStream.Get(out key, (int)num3))
                {
                    key = (byte[])null;
                    iv = (byte[])null;
                    memoryStream = memoryStream.Dispose<MemoryStream>();
                    return false;
                }
                memoryStream = memoryStream.Dispose<MemoryStream>();
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
                memoryStream = memoryStream.Dispose<MemoryStream>();
                cryptoServiceProvider = cryptoServiceProvider.Dispose<RSACryptoServiceProvider>();
            }
            return false;
        }

        /// <summary>
        /// Reads a ushort length followed by the signature bytes. A 4096-bit RSA signature is 512
        /// bytes, which fits easily in a ushort.
        /// </summary>
        private static bool GetSigned(MemoryStream stream, out byte[] signedBuffer)
        {
            signedBuffer = (byte[])null;
            try
            {
                ushort count;
                if (!stream.Get(out count))
                    return false;
                if (!stream.Get(out signedBuffer, (int)count))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
            }
            return false;
        }

        private static bool GetEncodedValues(MemoryStream stream, out byte[] encodedValuesData)
        {
            encodedValuesData = (byte[])null;
            try
            {
                int count;
                if (!stream.Get(out count))
                    return false;
                // A count of zero or below skips the read and still returns true with null data,
                // which later gives no feature set.
                if (count > 0 && !stream.Get(out encodedValuesData, count))
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the signed data with CredentialData.Generate and checks it against the embedded
        /// public key, using SHA-512 as the hash for VerifyData. A mismatch in any of product ID,
        /// app ID, app name or value bytes makes verification fail.
        /// </summary>
        private static bool VerifyResult(
          byte[] signedBuffer,
          Guid productID,
          Guid appID,
          string appName,
          byte[] encodedValuesData)
        {
            RSACryptoServiceProvider cryptoServiceProvider = (RSACryptoServiceProvider)null;
            try
            {
                byte[] buffer = CredentialData.Generate(productID, appID, appName, encodedValuesData);
                cryptoServiceProvider = new RSACryptoServiceProvider(4096);
                RSAParameters rsaParameters = new AsnKeyParser(Convert.FromBase64String(RsaKeys.PublicKeyBase64)).ParseRSAPublicKey();
                cryptoServiceProvider.ImportParameters(rsaParameters);
                if (!cryptoServiceProvider.VerifyData(buffer, (object)new SHA512Managed(), signedBuffer))
                {
                    cryptoServiceProvider = cryptoServiceProvider.Dispose<RSACryptoServiceProvider>();
                    return false;
                }
                cryptoServiceProvider = cryptoServiceProvider.Dispose<RSACryptoServiceProvider>();
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
                cryptoServiceProvider = cryptoServiceProvider.Dispose<RSACryptoServiceProvider>();
            }
            return false;
        }

        /// <summary>
        /// Returns null without error when there is no value data. Unreadable data throws
        /// InvalidDataException, which is logged and rethrown to the public Validate, and that
        /// method returns false.
        /// </summary>
        private static XBODataSet Validate(XBOSchema schema, byte[] encodedValuesData)
        {
            if (encodedValuesData == null || encodedValuesData.Length == 0)
                return (XBODataSet)null;
            MemoryStream memoryStream = (MemoryStream)null;
            try
            {
                memoryStream = new MemoryStream(encodedValuesData);
                XBODataSet dataSet;
                if (!new XBODataReader().Read((Stream)memoryStream, schema, out dataSet))
                    throw new InvalidDataException();
                memoryStream = memoryStream.Dispose<MemoryStream>();
                return dataSet;
            }
            catch (Exception ex)
            {
                memoryStream = memoryStream.Dispose<MemoryStream>();
                Log.Instance<ValidateAuthorization>().Error((object)ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Does a linear scan of m_disabledProducticguids using Guid equality.
        /// </summary>
        private static bool IsDisabled(Guid appID)
        {
            Guid[] disabledProducticguids = ValidateAuthorization.m_disabledProducticguids;
            for (int index = 0; index < disabledProducticguids.Length; ++index)
            {
                if (appID.Equals(disabledProducticguids[index]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the two embedded RSA keys: Decrypt uses PrivateKeyBase64 to unwrap the AES key,
        /// and VerifyResult uses PublicKeyBase64 to check signatures.
        /// </summary>
        private class RsaKeys
        {
            internal static string PublicKeyBase64 => "MIICIjANBgkqhkiG9w0BAQEFAAOCAg8AMIICCgKCAgEAuSbwGqaqXmH04GeGSrKdsy6emlEPEmr+2OFgll6Rt3wdrZJ2PDtgQUxlAkItFU9tRSFhMj35uUjqp6q8Tt6XXQ97nNuyGr5P7AiNwElrNxhTLYBwk+ejt6eI2Bb5LIuvsRH8MgPPUhaO3o+0kJnnhl+YKTjIVkEJiNe0DXU9hnmQzpzN7nbhyXTep8XYihyiaBo6L+NbHfMhg2qhklVZlspMUK8SKM2w7f31/xu+sUnLOqKdv2imbMx3+0knrBdBIe3EFrQY7WXggTkMwvuSyOcONCRlCGwd/D7/VFfH1N7NhtXOS/kjTLwOmGVNuOs8PvNWC59a3rXqXCLBo9OoY2H1ITHviC6/eCMgw8FvOyubItG/HU3wvwUpiOdYHPEJHZCwEIqRl19Qhin3o5dVzZCIvBdHvu8cplbmGnpaSN+mYjmIDsM4fGbFXl7QT5ttQt+yMs+NFT5EOcjbWKG6TgmjEJ9qLxYaO7tdTaHWMR5R+U9hg+n8AwGZJYM9IrH+7B8aRGPgCWfrvTtRblnwxSVkj+lD+cgshQCnC5Ps6zOWbww1vKobf7sTlXP0ZEK3SW0NUmTlb9/t8y6Lv89bXoU2UwolVkWML0tTkgmCmA8vtimzrhWq2FhSm+BG7Pwvtz0uqv40RGiqDRWK/3yxaD9Zso6O4W4wDvhklF6BskOoRG/hM9P+h2nq0N0CAwEAAQ==";

            internal static string PrivateKeyBase64 => "<RSA_PRIVATE_KEY_BASE64>";
        }
    }
}
