/*
 * Builds an outgoing ASN.1 SEQUENCE from four parts: a version INTEGER, the auth code as an
 * IA5String, signed data as a BIT STRING and an SESignature nested as its own SEQUENCE. The
 * constructor keeps the byte array and the signature object by reference.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;

namespace HxSignSeal
{
	public class SaveSignatureRequest: Asn1Encodable
    {
        private int version;
        private string strAuthCode;
        private byte[] btSignData;
        private SESignature sesign;
        public SaveSignatureRequest(int version, string strAuthCode,byte[] btSignData, SESignature sesign)
        {
            this.version = version;
            this.strAuthCode = strAuthCode;
            this.btSignData = btSignData;
            this.sesign = sesign;
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(version));
            toSignData.Add(new DerIA5String(strAuthCode));
            toSignData.Add(new DerBitString(btSignData));
            // The SESignature is embedded through its own ToAsn1Object as a SEQUENCE of TBSign and
            // a BIT STRING, not as pre-encoded bytes.
            toSignData.Add(sesign);
            return new DerSequence(toSignData);
        }
        #endregion
    }
}
