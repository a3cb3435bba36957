/*
 * Models the signed content of a seal signature as a seven-element DER sequence: version, the
 * ESeal, a time field, the data hash, a property string, the certificate bytes and the signature
 * algorithm OID. One constructor decodes a received sequence and the other takes values for
 * ToAsn1Object to encode, and both use the same element order. The time slot holds either TSA
 * bytes as a BIT STRING or a UTCTime.
 */
using System;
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
	public class TBSign : Asn1Encodable
    {
        /// <summary>
        /// version has no property and is only read from or written to element 0.
        /// </summary>
        private int version;
        private ESeal eseal;
        public ESeal Eseal
        {
            get { return eseal; }
            set { eseal = value; }
        }

        private DateTime timeinfo;
        public DateTime Timeinfo
        {
            get { return timeinfo; }
            set { timeinfo = value; }
        }
        // hash data
        private byte[] datahash;
        public byte[] Datahash
        {
            get { return datahash; }
            set { datahash = value; }
        }
        private string propertyinfo;
        public string Propertyinfo
        {
            get { return propertyinfo; }
            set { propertyinfo = value; }
        }
        private byte[] cert;
        public byte[] Cert
        {
            get { return cert; }
            set { cert = value; }
        }
        
        private string signatureAlogrithm;
        public string SignatureAlogrithm
        {
            get { return signatureAlogrithm; }
            set { signatureAlogrithm = value; }
        }
        private byte[] tsaInfo;
        public byte[] TsaInfo
        {
            get { return tsaInfo; }
            set { tsaInfo = value; }
        }

        public TBSign(DerSequence seq)
        {
            int i = 0;
            // A sequence with any count other than 7 is rejected before any element is read.
            if (seq.Count != 7)
            {
                throw new Org.BouncyCastle.Security.InvalidParameterException("序列的项数目不对：" + seq.Count.ToString());
            }
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            // IntValue keeps only the low 32 bits of the integer.
                            this.version = ((DerInteger)obj).Value.IntValue;
                            break;
                        }
                    case 1:
                        {
                            this.eseal = new ESeal((DerSequence)obj);
                            break;
                        }
                    case 2:
                        {
                            // This is an exact type test. A BIT STRING fills tsaInfo and leaves
                            // timeinfo at DateTime's default; anything else is cast to UTCTime, so
                            // any other type throws InvalidCastException.
                            if (obj.GetType() == typeof(DerBitString)) // 判断对象类型
                            {
                                this.tsaInfo = ((DerBitString)obj).GetBytes();
                            }
                            else
                            {

                                this.timeinfo = ((DerUtcTime)obj).ToDateTime();
                            }
                            break;
                        }
                    case 3:
                        {
                            this.datahash = ((DerBitString)obj).GetBytes();
                            break;
                        }
                    case 4:
                        {
                            this.propertyinfo = ((DerIA5String)obj).GetString();
                            break;
                        }
                    case 5:
                        {
                            this.cert = ((DerOctetString)obj).GetOctets();
                            break;
                        }
                    case 6:
                        {
                            // The algorithm is kept as its dotted OID string, and ToAsn1Object
                            // turns it back into an OID, which rejects a string that is not a
                            // valid OID.
                            this.signatureAlogrithm = ((DerObjectIdentifier)obj).Id;
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }

        /// <summary>
        /// Both timeinfo and tsaInfo are taken, but the encoding uses only one of them.
        /// </summary>
        public TBSign(int version,ESeal eseal, DateTime timeinfo, byte[] tsaInfo,byte[] datahash,string propertyinfo, byte[] cert,string signatureAlogrithm)
        {           
            this.version = version;
            this.eseal = eseal;
            this.timeinfo = timeinfo;
            this.tsaInfo = tsaInfo;
            this.datahash = datahash;
            this.propertyinfo = propertyinfo;
            this.cert = cert;
            this.signatureAlogrithm = signatureAlogrithm;
        }

        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            //成员顺序和类型必须对应
            Asn1EncodableVector toSignData = new Asn1EncodableVector();
            toSignData.Add(new DerInteger(version));
            // eseal goes into the vector as an Asn1Encodable and encodes itself.
            toSignData.Add(eseal);
            // A non-null tsaInfo wins, so timeinfo is not encoded, and decoding that output sets
            // only tsaInfo.
            if (tsaInfo != null)
            {
                toSignData.Add(new DerBitString(tsaInfo));
            }
            else
            {
                // UTCTime carries only a two-digit year.
                toSignData.Add(new DerUtcTime(timeinfo));
            }

            toSignData.Add(new DerBitString(datahash));
            toSignData.Add(new DerIA5String(propertyinfo));
            toSignData.Add(new DerOctetString(cert));
            toSignData.Add(new DerObjectIdentifier(signatureAlogrithm));
            
            return new DerSequence(toSignData);
        }
        #endregion

    }
}
