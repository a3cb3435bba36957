/*
 * Builds an outgoing ASN.1 SEQUENCE from five fields, in this order: a version INTEGER, the
 * certificate bytes as an OCTET STRING, the auth code as an IA5String, signed data as a BIT STRING
 * and a signature algorithm object identifier. The constructor keeps the arrays by reference, so
 * later changes to them show up in the encoding.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;

using iTextSharp.text.pdf;
using iTextSharp.text;

using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace HxSignSeal
{
	public class GetSeSealRequest: Asn1Encodable
    {
        private int version;
        private byte[] btCert;
        private string strAuthCode;
        private byte[] btSignData;
        private string SignatureAlgorithm;

        public GetSeSealRequest(int version, byte[] btCert, string strAuthCode, byte[] btSignData, string SignatureAlgorithm )
        {
            this.version = version;
            this.btCert = btCert;
            this.strAuthCode = strAuthCode;
            this.btSignData = btSignData;
            this.SignatureAlgorithm = SignatureAlgorithm;
        }

        #region DERObject Overrides
        /// <summary>
        /// Fields are written in constructor order. The algorithm string goes through
        /// DerObjectIdentifier, which throws unless it is dotted-decimal OID text. The BIT STRING
        /// is built with no unused bits, so btSignData is carried byte for byte.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(version));
            toSignData.Add(new DerOctetString(btCert));
            toSignData.Add(new DerIA5String(strAuthCode));
            toSignData.Add(new DerBitString(btSignData));
            toSignData.Add(new DerObjectIdentifier(SignatureAlgorithm));

            return new DerSequence(toSignData);

        }
        #endregion
    }
}
