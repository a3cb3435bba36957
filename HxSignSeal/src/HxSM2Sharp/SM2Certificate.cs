/*
 * Parses a DER X.509 certificate, decodes its subject public key as a point on the shared curve,
 * and returns SM2.SM3ForSign of that key and the data.
 */
using Org.BouncyCastle.X509;

namespace HxSM2Sharp
{
    public class SM2Certificate
    {
        //证书公钥的 SM3(Z || data)
        public static byte[] SM3ForSign(byte[] certRaw, byte[] data)
        {
            X509Certificate cert = new X509CertificateParser().ReadCertificate(certRaw);
            SM2 sm2 = SM2.Instance;
            return sm2.SM3ForSign(sm2.ecc_curve.DecodePoint(cert.CertificateStructure.SubjectPublicKeyInfo.PublicKeyData.GetBytes()), data);
        }
    }
}
