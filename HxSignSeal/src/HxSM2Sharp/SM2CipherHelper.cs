/*
 * Wraps SM2.Cipher into string-based SM2 encryption and decryption with hex-encoded keys.
 * SMFormat_enc and SMFormat_dec use Base64 of a DER SM2Cipher sequence (x, y, C3, ciphertext).
 * Encrypt and Decrypt use one hex string of C1, ciphertext and C3, in that order. Each call runs
 * an Init, one Encrypt or Decrypt, and then Dofinal.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Math.EC;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Digests;

namespace HxSM2Sharp
{
    public class SM2CipherHelper
    {
        public static string SMFormat_enc(string publicKey, byte[] data)
        {
            byte[] pubkey = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(publicKey);

            // Cipher.Encrypt masks in place, so working on a copy leaves the caller's data
            // unchanged.
            byte[] cipherTxt = new byte[data.Length];
            Array.Copy(data, 0, cipherTxt, 0, data.Length);

            SM2.Cipher cipher = new SM2.Cipher();
            SM2 sm2 = SM2.Instance;
            // publicKey must be the hex of an encoded curve point, such as the 65-byte 04||x||y
            // form.
            ECPoint userKey = sm2.ecc_curve.DecodePoint(pubkey);
            ECPoint c1 = cipher.Init_enc(sm2, userKey);
            cipher.Encrypt(cipherTxt);
            byte[] c3 = new byte[32];
            cipher.Dofinal(c3);

            HxSignSeal.SM2Cipher SM2_Cipher = new HxSignSeal.SM2Cipher(
                c1, c3, cipherTxt
                );
            return Convert.ToBase64String(SM2_Cipher.GetEncoded());
        }

        public static string Encrypt(string publicKey, byte[] data)
        {
            byte[] pubkey = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(publicKey);

            byte[] cipherTxt = new byte[data.Length];
            Array.Copy(data, 0, cipherTxt, 0, data.Length);

            SM2.Cipher cipher = new SM2.Cipher();
            SM2 sm2 = SM2.Instance;
            ECPoint userKey = sm2.ecc_curve.DecodePoint(pubkey);
            ECPoint c1 = cipher.Init_enc(sm2, userKey);
            cipher.Encrypt(cipherTxt);
            byte[] c3 = new byte[32];
            cipher.Dofinal(c3);

            // Writes C1 as GetEncoded gives it, then the ciphertext, then C3, each as hex. Decrypt
            // reads C1 as the first 65 bytes.
            string cipherText =
                    (new System.Text.UTF8Encoding()).GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(c1.GetEncoded()))
                    + (new System.Text.UTF8Encoding()).GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(cipherTxt))
                    + (new System.Text.UTF8Encoding()).GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(c3));

            return cipherText;
        }

        public static byte[] SMFormat_dec(string privateKey, string secretData)
        {
            byte[] cipherByte = Convert.FromBase64String(secretData);

            Org.BouncyCastle.Asn1.Asn1InputStream aIn = new Org.BouncyCastle.Asn1.Asn1InputStream(cipherByte);
            Org.BouncyCastle.Asn1.Asn1Sequence seq = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(aIn.ReadObject());

            HxSignSeal.SM2Cipher SM2_Cipher = new HxSignSeal.SM2Cipher((Org.BouncyCastle.Asn1.DerSequence)seq);
            
            SM2 sm2 = SM2.Instance;

            byte[] prik = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(privateKey);
            // The private key hex is read as an unsigned big-endian scalar.
            BigInteger userD = new BigInteger(1, prik);

            BigInteger x = new BigInteger(1, SM2_Cipher.X);
            BigInteger y = new BigInteger(1, SM2_Cipher.Y);
            ECFieldElement x1 = new FpFieldElement(sm2.ecc_p, x);
            ECFieldElement y1 = new FpFieldElement(sm2.ecc_p, y);
            ECPoint c1;
            // C1 is built straight from the sequence's X and Y integers, and BigInteger(1, ...)
            // ignores a leading zero sign byte.
            c1 = new FpPoint(sm2.ecc_curve, x1, y1);

            byte[] encryptedData = SM2_Cipher.CipherText;
            byte[] c3 = SM2_Cipher.Hash;

            SM2.Cipher cipher = new SM2.Cipher();
            cipher.Init_dec(userD, c1);
            cipher.Decrypt(encryptedData);

            // Throws InvalidCipherTextException if the recomputed C3 differs from the stored one,
            // so in that case no plaintext is returned.
            cipher.Dofinal(c3);
            return encryptedData;
        }

        public static byte[] Decrypt(string privateKey, string secretData)
        {
            byte[] cipherByte = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(secretData);

            // The bytes are turned back into a hex string so the three parts can be cut out by
            // character offsets.
            string cipherStr = (new System.Text.UTF8Encoding()).GetString(Org.BouncyCastle.Utilities.Encoders.Hex.Encode(cipherByte));

            byte[] c1 = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(cipherStr.Substring(0, 130));
            // The ciphertext length is the total minus 65 bytes of C1 and 32 bytes of C3, so 107
            // input bytes give 10. Input shorter than 97 bytes makes Substring throw.
            int encryptedDataLen = cipherByte.Length - 65 - 32;
            byte[] encryptedData = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(cipherStr.Substring(65 * 2, encryptedDataLen * 2));
            byte[] c3 = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(cipherStr.Substring(65 * 2 + encryptedDataLen * 2, 32 * 2));

            SM2 sm2 = SM2.Instance;

            byte[] prik = Org.BouncyCastle.Utilities.Encoders.Hex.Decode(privateKey);
            BigInteger userD = new BigInteger(1, prik);

            ECPoint c1Point = sm2.ecc_curve.DecodePoint(c1);

            SM2.Cipher cipher = new SM2.Cipher();
            cipher.Init_dec(userD, c1Point);
            cipher.Decrypt(encryptedData);

            cipher.Dofinal(c3);
            return encryptedData;
        }
    }
}
