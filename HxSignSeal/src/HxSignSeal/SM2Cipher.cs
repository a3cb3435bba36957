/*
 * Holds an SM2 ciphertext as the ASN.1 sequence x INTEGER, y INTEGER, hash OCTET STRING,
 * ciphertext OCTET STRING, and encodes or decodes it through BouncyCastle's Asn1Encodable. X and Y
 * are kept as the signed big-endian bytes that BigInteger.ToByteArray yields.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Asn1.X9;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using iTextSharp.text.pdf;
using iTextSharp.text;


using System.Numerics;
using System.Security.Cryptography;



namespace HxSignSeal
{
	public class SM2Cipher : Asn1Encodable
    {
        private byte[] btX;
        public byte[] X
        {
            get { return btX; }
            set { btX = value; }
        }
        private byte[] btY;
        public byte[] Y
        {
            get { return btY; }
            set { btY = value; }
        }


        private byte[] btHash;
        public byte[] Hash
        {
            get { return btHash; }
            set { btHash = value; }
        }
        private byte[] btCipherText;
        public byte[] CipherText
        {
            get { return btCipherText; }
            set { btCipherText = value; }
        }


        #region DERObject Overrides
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector encodableVector = new Asn1EncodableVector();
            // DerInteger reads these bytes as two's complement, so the sign byte kept in X and Y
            // keeps the values positive.
            encodableVector.Add(new DerInteger(btX));
            encodableVector.Add(new DerInteger(btY));
            encodableVector.Add(new DerOctetString(btHash));
            encodableVector.Add(new DerOctetString(btCipherText));
            return new DerSequence(encodableVector);
        }
        public SM2Cipher(ECPoint p, byte[] hash, byte[] cipherText)
        {

            // Takes the point's X and Y directly. SMFormat_enc passes a normalized point, so these
            // are its affine coordinates.
            this.btX = p.X.ToBigInteger().ToByteArray();
            this.btY = p.Y.ToBigInteger().ToByteArray();
            this.btHash = hash;
            this.btCipherText = cipherText;
        }

        public SM2Cipher(byte[] x, byte[] y, byte[] hash,byte[] cipherText)
        {
            // Turns unsigned input into signed bytes: an x starting with 0x80 gains a leading 0x00
            // byte.
            this.btX = new Org.BouncyCastle.Math.BigInteger(1, x).ToByteArray(); ;
            this.btY = new Org.BouncyCastle.Math.BigInteger(1, y).ToByteArray();
            this.btHash = hash;
            this.btCipherText = cipherText;
        }


        public SM2Cipher(DerSequence seq)
        {
            int i = 0;
            // Fields are taken by position. Elements past the fourth are ignored, a shorter
            // sequence leaves the later fields null, and an element of the wrong type throws
            // InvalidCastException.
            foreach (Asn1Object obj in seq)
            {
                switch (i)
                {
                    case 0:
                        {
                            this.btX = ((DerInteger)obj).Value.ToByteArray();
                            break;
                        }
                    case 1:
                        {
                            this.btY = ((DerInteger)obj).Value.ToByteArray();
                            break;
                        }
                    case 2:
                        {
                            // These hash bytes are what Dofinal compares against the recomputed
                            // C3.
                            this.btHash = ((DerOctetString)obj).GetOctets();
                            break;
                        }
                    case 3:
                        {
                            this.btCipherText = ((DerOctetString)obj).GetOctets();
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
