/*
 * Decodes a reply made of a CommonResponse status and an ID string, held as a SEQUENCE of a nested
 * SEQUENCE and an IA5String. It can also encode the same two fields back in that order. Callers
 * read the result code through Crps and the ID through StrSignId.
 */
using System.Text;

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


namespace HxSignSeal
{
	public class SaveSignatureResponse : Asn1Encodable
    {
        private CommonResponse crps;
        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }
        private string strSignId;
        public string StrSignId
        {
            get { return strSignId; }
            set { strSignId = value; }
        }
        /// <summary>
        /// Element 0 goes to the CommonResponse parsing constructor, and element 1 must be an
        /// IA5String. A UTF8String there makes the cast throw, and a one-element sequence leaves
        /// the ID null.
        /// </summary>
        public SaveSignatureResponse(DerSequence seq)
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
                            this.strSignId = ((DerIA5String)obj).GetString();
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            //成员顺序和类型必须对应
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(crps);
            toSignData.Add(new DerIA5String(strSignId)); 
            return new DerSequence(toSignData);
        }
        #endregion
        
    }
}
