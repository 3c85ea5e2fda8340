using System.Security.Cryptography;

namespace Brimeto.PacificBay.Authorization.Core.Crypto
{
    /// <summary>
    /// Reads DER-encoded keys into key parameters: public keys as SubjectPublicKeyInfo, RSA
    /// private keys as PKCS#8. Malformed data throws CryptographicException.
    /// </summary>
    public class AsnKeyParser
    {
        private readonly byte[] m_keyData;

        public AsnKeyParser(byte[] keyData)
        {
            m_keyData = keyData;
        }

        public RSAParameters ParseRSAPublicKey()
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(m_keyData, out _);
                return rsa.ExportParameters(false);
            }
        }

        public RSAParameters ParseRSAPrivateKey()
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(m_keyData, out _);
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
    }
}
