using System;
using System.Security.Cryptography;

namespace Brimeto.PacificBay.Authorization.Core.Crypto
{
    /// <summary>
    /// Reads DER-encoded keys into key parameters: public keys as SubjectPublicKeyInfo (or a bare
    /// PKCS#1 RSA public key), RSA private keys as PKCS#8 (or bare PKCS#1). Malformed data throws
    /// CryptographicException.
    /// </summary>
    public class AsnKeyParser
    {
        private readonly byte[] m_keyData;

        public AsnKeyParser(byte[] keyData)
        {
            m_keyData = keyData ?? throw new ArgumentNullException(nameof(keyData));
        }

        public RSAParameters ParseRSAPublicKey()
        {
            using (RSA rsa = RSA.Create())
            {
                if (!TryImport(() => rsa.ImportSubjectPublicKeyInfo(m_keyData, out _)))
                    rsa.ImportRSAPublicKey(m_keyData, out _);
                return rsa.ExportParameters(false);
            }
        }

        public RSAParameters ParseRSAPrivateKey()
        {
            using (RSA rsa = RSA.Create())
            {
                if (!TryImport(() => rsa.ImportPkcs8PrivateKey(m_keyData, out _)))
                    rsa.ImportRSAPrivateKey(m_keyData, out _);
                return rsa.ExportParameters(true);
            }
        }

        public DSAParameters ParseDSAPublicKey()
        {
            using (DSA dsa = DSA.Create())
            {
                dsa.ImportSubjectPublicKeyInfo(m_keyData, out _);
                return dsa.ExportParameters(false);
            }
        }

        private static bool TryImport(Action import)
        {
            try
            {
                import();
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
