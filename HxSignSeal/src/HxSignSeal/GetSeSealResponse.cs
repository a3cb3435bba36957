/*
 * Decodes a reply into five parts and can re-encode the same five fields: a status block, a list
 * of ESeal entries, a signature algorithm OID, signature bytes and an ID string. The DerSequence
 * constructor reads elements by position. It hands the status to CommonResponse and each list
 * entry to the ESeal sequence constructor. ToAsn1Object writes the fields back in the same order,
 * so the parser and encoder must change together.
 */
using System.Collections.Generic;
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
	public class GetSeSealResponse : Asn1Encodable
    {
        private CommonResponse crps;
        public CommonResponse Crps
        {
            get { return crps; }
            set { crps = value; }
        }
        private List<ESeal> listEseal;
        public List<ESeal> ListEseal
        {
            get { return listEseal; }
            set { listEseal = value; }
        }

        private string signatureAlgorithm;
        public string SignatureAlgorithm
        {
            get { return signatureAlgorithm; }
            set { signatureAlgorithm = value; }
        }
        private byte[] btSignData;
        public byte[] BtSignData
        {
            get { return btSignData; }
            set { btSignData = value; }
        }

        private string strSignID;
        public string StrSignID
        {
            get { return strSignID; }
            set { strSignID = value; }
        }

        /// <summary>
        /// Positions 0 to 4 map to status, seal list, algorithm, signature bytes and ID. Extra
        /// elements are skipped, and absent ones leave fields null. A type mismatch at any position
        /// throws InvalidCastException.
        /// </summary>
        public GetSeSealResponse(DerSequence seq)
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
                            // The list is reset before it is filled, so it ends up holding only
                            // the entries of this sequence.
                            if (listEseal != null)
                            {
                                listEseal.Clear();
                            }
                            else
                            {
                                this.listEseal = new List<ESeal>();
                            }
                            // Position 1 is itself a SEQUENCE, and every element inside it must be
                            // a SEQUENCE describing one seal. An empty inner sequence yields an
                            // empty list, not null.
                            DerSequence eseals = (DerSequence)obj;
                            foreach (Asn1Object obj2 in eseals) 
                            {
                                ESeal eseal = new ESeal((DerSequence)obj2);
                                this.listEseal.Add(eseal);
                            }                            
                            break;
                        }
                    case 2:
                        {
                            // Stores the dotted-decimal text of the OID, the same form
                            // ToAsn1Object feeds back into DerObjectIdentifier.
                            this.signatureAlgorithm = ((DerObjectIdentifier)obj).Id;
                              break;
                        }
                    case 3:
                        {
                            this.btSignData = ((DerBitString)obj).GetBytes();
                            break;
                        }
                    case 4:
                        {
                            this.strSignID = ((DerIA5String)obj).GetString();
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
            // The list is wrapped again as a nested SEQUENCE, so element 1 has the shape the
            // parsing constructor reads.
            toSignData.Add(new DerSequence(listEseal.ToArray()));
            toSignData.Add(new DerObjectIdentifier(signatureAlgorithm));
            toSignData.Add(new DerBitString(btSignData));
            toSignData.Add(new DerIA5String(strSignID));
            return new DerSequence(toSignData);
        }
        #endregion
    }
}
