/*
 * Encodes a version number and certificate bytes for sending, as an ASN.1 SEQUENCE of INTEGER and
 * OCTET STRING. The bytes are wrapped exactly as given.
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
	public class VerifyStrRequest : Asn1Encodable
    {
        private int version;
        private byte[] btcert;
        /// <summary>
        /// btcert is kept by reference, so changes to the array before encoding show up in the
        /// output.
        /// </summary>
        public VerifyStrRequest(int version,byte[] btcert)
        {
            this.version = version;
            this.btcert = btcert;

        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(version));
            toSignData.Add(new DerOctetString(btcert));

            return new DerSequence(toSignData);

        }
        #endregion
    }
}
