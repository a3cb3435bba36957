/*
 * Forms an outgoing request from three parts: a version number, a signature algorithm OID string
 * and one ESeal. They are encoded as an ASN.1 SEQUENCE of INTEGER, OBJECT IDENTIFIER and the
 * seal's own ASN.1 structure.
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


using System.Net;  // HttpWebRequest类 继承 WebRequest类
using System.IO; // Stream类
using System.Security; // SecureString类

namespace HxSignSeal
{
	public class SESealVerifyRequest: Asn1Encodable
    {
        private int version;
        private ESeal eseal;
        private string SignatureAlgorithm;
        public SESealVerifyRequest(int version, string SignatureAlgorithm, ESeal eseal)
        {
            this.version = version;
            this.SignatureAlgorithm = SignatureAlgorithm;                    
            this.eseal = eseal;
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(this.version));
            // The OID string must be dotted-decimal text, or DerObjectIdentifier throws while the
            // request is being encoded.
            toSignData.Add(new DerObjectIdentifier(this.SignatureAlgorithm));
            // The seal is added as an Asn1Encodable. Its own ToAsn1Object supplies the nested
            // structure, not a byte wrapper.
            toSignData.Add(this.eseal);
            return new DerSequence(toSignData);
        }
        #endregion
    }
}
