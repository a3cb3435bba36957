/*
 * Represents a reply made of a CommonResponse status, an auth code string and signed data bytes,
 * and handles it in both directions. The three-argument constructor plus ToAsn1Object produce a
 * SEQUENCE of a nested SEQUENCE, an IA5String and a BIT STRING. The DerSequence constructor reads
 * that layout back by position. Keeping the two in step lets an encoded response decode into equal
 * fields.
 */
using System.Text;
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
	public class VerifyStrResponse: Asn1Encodable
    {
        private string strAuthCode;
        public string StrAuthCode
        {
            get { return strAuthCode; }
            set { strAuthCode = value; }
        }
        private CommonResponse crps;
        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }
        private byte[] btSignData;
        public byte[] BtSignData
        {
            get { return btSignData; }
            set { btSignData = value; }
        }
        public VerifyStrResponse(CommonResponse crps, string strAuthCode, byte[] btSignData)
        {
            this.crps = crps;
            this.strAuthCode = strAuthCode;
            this.btSignData = btSignData;

        }
        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            //成员顺序和类型必须对应
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(crps);
            toSignData.Add(new DerIA5String(strAuthCode));
            // The BIT STRING has no unused bits, so GetBytes in the parser returns btSignData
            // exactly.
            toSignData.Add(new DerBitString(btSignData));            
            return new DerSequence(toSignData);
        }
        /// <summary>
        /// Elements past index 2 are ignored, and missing ones leave fields null. A mistyped
        /// element, such as a UTF8String at index 1, throws InvalidCastException.
        /// </summary>
        public VerifyStrResponse(DerSequence seq)
        {
            int i = 0;
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.crps = new CommonResponse((DerSequence)obj);
                            break;
                        }
                    case 1:
                        {
                            this.strAuthCode = ((DerIA5String)obj).GetString();
                            break;
                        }
                    case 2:
                        {
                            this.btSignData = ((DerBitString)obj).GetBytes();
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }
        #endregion
    }
}
