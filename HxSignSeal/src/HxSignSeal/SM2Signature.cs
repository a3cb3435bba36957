/*
 * Holds two signature values, r and s, as fixed 32-byte big-endian arrays. It converts between
 * three shapes: a DER SEQUENCE of two INTEGERs, a raw 64-byte block of r followed by s, and the
 * object itself. Inputs are brought to exactly 32 bytes on the way in, ToSignData joins them, and
 * ToAsn1Object re-encodes them as positive DER INTEGERs.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Asn1.X9;
using System.Security.Cryptography;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;

using iTextSharp.text.pdf;
using iTextSharp.text;

using System.Security.Cryptography;

namespace HxSignSeal
{
    public class SM2Signature : Asn1Encodable
    {
        private byte[] btR;


        private byte[] btS;


        #region DERObject Overrides

        
        /// <summary>
        /// iType 0 parses btRS as a DER SEQUENCE and left-pads each INTEGER with zeros to 32 bytes,
        /// so an r with 31 significant bytes gains one leading zero. An INTEGER needing more than
        /// 32 bytes makes AsUnsignedByteArray throw. iType 1 instead splits a raw block, taking
        /// bytes 0 to 31 as r and 32 to 63 as s.
        /// </summary>
        public SM2Signature(byte[] btRS,int iType)
        {
            switch (iType)
            {
                case 0:
                    {
                        this.btR = new byte[32];
                        this.btS = new byte[32];
                        Asn1InputStream asn1 = new Asn1InputStream(btRS);
                        Asn1Sequence seq = Asn1Sequence.GetInstance(asn1.ReadObject());
                        this.btR = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, ((DerInteger)seq[0]).Value);

                        this.btS = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, ((DerInteger)seq[1]).Value);
                        break;
                    }
                case 1:
                    {
                        this.btR = new byte[32];
                        this.btS = new byte[32];
                        // btRS must hold at least 64 bytes here, or Array.Copy throws
                        // ArgumentException.
                        System.Array.Copy(btRS, 0, this.btR, 0, 32);
                        System.Array.Copy(btRS, 32, this.btS, 0, 32);
                        break;
                    }
                default:
                    break;
            }

        }
        /// <summary>
        /// Reads r from element 0 and s from element 1 of an already parsed SEQUENCE, with the same
        /// 32-byte padding as type 0. Any further elements are ignored.
        /// </summary>
        public SM2Signature(DerSequence seq)
        {
            int i = 0;
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.btR = new byte[32];
                            this.btR = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, ((DerInteger)obj).Value);

                            break;
                        }
                    case 1:
                        {
                            this.btS = new byte[32];
                            this.btS = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, ((DerInteger)obj).Value);
                            break;
                        }
                    default: break;
                }
                i++;
            }
        }

        /// <summary>
        /// 将r+s完整的64字节数据data返回
        /// </summary>
        /// <returns></returns>
        public byte[] ToSignData() {
            // The layout is r in bytes 0 to 31 and s in bytes 32 to 63, the same layout that
            // constructor type 1 accepts.
            byte[] retdata = new byte[64];
            Array.Copy(btR, 0, retdata, 0, 32);
            Array.Copy(btS, 0, retdata, 32, 32);
            return retdata;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector encodable = new Asn1EncodableVector();


            byte[] btr = new byte[33];

            byte[] bts = new byte[33];

            // DER INTEGERs are two's complement, so a value whose top bit is set gets a leading
            // zero byte to stay positive. For example, an r starting 9A becomes 33 bytes starting
            // 00 9A.
            if (this.btR[0] >= 128) {
                btr[0] = 0;
                Array.Copy(btR, 0, btr, 1, 32);
                encodable.Add(new DerInteger(btr));
            }
            else
            {
                // BigInteger with sign 1 reads the bytes as unsigned and drops leading zeros. An r
                // starting 00 12 therefore encodes in 31 bytes, the minimal DER form.
                encodable.Add(new DerInteger(new BigInteger(1, this.btR)));
            }

            if (this.btS[0] >= 128)
            {
                bts[0] = 0;
                Array.Copy(btS, 0, bts, 1, 32);
                encodable.Add(new DerInteger(bts));
            }
            else
            {
                encodable.Add(new DerInteger(new BigInteger(1, this.btS)));
            }

            return new DerSequence(encodable);
        }
        #endregion


    }
}
