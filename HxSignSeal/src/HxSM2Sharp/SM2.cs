/*
 * Verifies SM2 signatures and runs SM2 public-key encryption over one fixed prime curve, built
 * once in the shared Instance. SM3ForSign hashes a public key and a message into the 32-byte
 * digest that Verify checks against a 64-byte r||s signature. The nested Cipher holds one
 * encryption or decryption at a time: Init_enc or Init_dec derives the shared point, Encrypt or
 * Decrypt then runs over the data in order, and Dofinal ends the run by writing or checking the
 * 32-byte C3 hash.
 */
using System;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Security;

namespace HxSM2Sharp
{
    public class SM2
    {
        //GB/T 32918 推荐曲线参数
        public static readonly SM2 Instance = new SM2();

        /// <summary>
        /// These hex constants are the field prime p, the coefficients a and b, the group order n
        /// and the base point G, and the constructor builds the curve and G from them.
        /// </summary>
        public readonly BigInteger ecc_p = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFF", 16);
        public readonly BigInteger ecc_a = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF00000000FFFFFFFFFFFFFFFC", 16);
        public readonly BigInteger ecc_b = new BigInteger("28E9FA9E9D9F5E344D5A9E4BCF6509A7F39789F515AB8F92DDBCBD414D940E93", 16);
        public readonly BigInteger ecc_n = new BigInteger("FFFFFFFEFFFFFFFFFFFFFFFFFFFFFFFF7203DF6B21C6052B53BBF40939D54123", 16);
        public readonly BigInteger ecc_gx = new BigInteger("32C4AE2C1F1981195F9904466A39C9948FE30BBFF2660BE1715A4589334C74C7", 16);
        public readonly BigInteger ecc_gy = new BigInteger("BC3736A2F4F6779C59BDCEE36B692153D0A9877CC62A474002DF32E52139F0A0", 16);
        public readonly ECCurve ecc_curve;
        public readonly ECPoint ecc_point_g;

        private SM2()
        {
            ecc_curve = new FpCurve(ecc_p, ecc_a, ecc_b, ecc_n, BigInteger.One);
            ecc_point_g = ecc_curve.CreatePoint(ecc_gx, ecc_gy);
        }

        //SM3(Z || data)，Z 取默认用户ID 1234567812345678
        public byte[] SM3ForSign(ECPoint userKey, byte[] data)
        {
            byte[] userId = System.Text.Encoding.ASCII.GetBytes("1234567812345678");
            SM3Digest sm3 = new SM3Digest();
            // Z starts with the ID length in bits as two big-endian bytes: 16 ASCII bytes give
            // 128, written as 0x00 then 0x80.
            sm3.Update((byte)(userId.Length * 8 >> 8));
            sm3.Update((byte)(userId.Length * 8));
            sm3.BlockUpdate(userId, 0, userId.Length);
            userKey = userKey.Normalize();
            foreach (ECFieldElement e in new ECFieldElement[] { ecc_curve.A, ecc_curve.B, ecc_point_g.AffineXCoord, ecc_point_g.AffineYCoord, userKey.AffineXCoord, userKey.AffineYCoord })
            {
                byte[] p = e.GetEncoded();
                sm3.BlockUpdate(p, 0, p.Length);
            }
            byte[] z = new byte[32];
            // DoFinal also resets the digest, so the same object then hashes Z followed by the
            // message.
            sm3.DoFinal(z, 0);
            sm3.BlockUpdate(z, 0, z.Length);
            sm3.BlockUpdate(data, 0, data.Length);
            byte[] md = new byte[32];
            sm3.DoFinal(md, 0);
            return md;
        }

        //验证 r||s 签名
        public bool Verify(ECPoint userKey, byte[] data, byte[] signature)
        {
            BigInteger r = new BigInteger(1, signature, 0, 32);
            BigInteger s = new BigInteger(1, signature, 32, 32);
            // t = (r + s) mod n. r and s must each lie in 1..n-1 and t must be non-zero, or the
            // signature is rejected before any hashing. Only the first 64 bytes of the signature
            // are read.
            BigInteger t = r.Add(s).Mod(ecc_n);
            if (r.SignValue == 0 || r.CompareTo(ecc_n) >= 0 || s.SignValue == 0 || s.CompareTo(ecc_n) >= 0 || t.SignValue == 0)
                return false;
            BigInteger e = new BigInteger(1, SM3ForSign(userKey, data));
            // Computes s·G + t·P, and the signature holds when (e + x1) mod n equals r.
            ECPoint x1y1 = ecc_point_g.Multiply(s).Add(userKey.Multiply(t)).Normalize();
            return r.Equals(e.Add(x1y1.AffineXCoord.ToBigInteger()).Mod(ecc_n));
        }

        public class Cipher
        {
            /// <summary>
            /// ct is the next KDF counter, key holds the current 32-byte keystream block, and
            /// keyOff counts how much of that block is used.
            /// </summary>
            private int ct;
            private ECPoint p2;
            private SM3Digest sm3keybase;
            private SM3Digest sm3c3;
            private byte[] key = new byte[32];
            private int keyOff;
            private bool decrypting;

            private void Reset()
            {
                // sm3keybase is primed with x2||y2 and cloned for every key block. sm3c3 gets x2
                // now, the plaintext later and y2 in Dofinal.
                sm3keybase = new SM3Digest();
                sm3c3 = new SM3Digest();
                byte[] p = p2.AffineXCoord.GetEncoded();
                sm3keybase.BlockUpdate(p, 0, p.Length);
                sm3c3.BlockUpdate(p, 0, p.Length);
                p = p2.AffineYCoord.GetEncoded();
                sm3keybase.BlockUpdate(p, 0, p.Length);
                ct = 1;
                NextKey();
            }

            //KDF: SM3(x2 || y2 || ct)
            private void NextKey()
            {
                // Cloning leaves the x2||y2 prefix untouched. The counter goes in as four
                // big-endian bytes, so ct = 1 gives 00 00 00 01 and the next block uses 2.
                SM3Digest sm3keycur = new SM3Digest(sm3keybase);
                sm3keycur.Update((byte)(ct >> 24));
                sm3keycur.Update((byte)(ct >> 16));
                sm3keycur.Update((byte)(ct >> 8));
                sm3keycur.Update((byte)ct);
                sm3keycur.DoFinal(key, 0);
                keyOff = 0;
                ct++;
            }

            public ECPoint Init_enc(SM2 sm2, ECPoint userKey)
            {
                SecureRandom random = new SecureRandom();
                BigInteger k;
                do
                {
                    // Draws k with n's bit length and retries until 1 <= k < n.
                    k = new BigInteger(sm2.ecc_n.BitLength, random);
                } while (k.SignValue == 0 || k.CompareTo(sm2.ecc_n) >= 0);
                p2 = userKey.Multiply(k).Normalize();
                decrypting = false;
                Reset();
                return sm2.ecc_point_g.Multiply(k).Normalize();
            }

            public void Encrypt(byte[] data)
            {
                // The plaintext goes into C3 before it is masked, and Decrypt adds it after
                // unmasking, so both sides hash the same bytes. A new key block is made every 32
                // bytes, and later calls continue the same keystream.
                sm3c3.BlockUpdate(data, 0, data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    if (keyOff == key.Length)
                        NextKey();
                    data[i] ^= key[keyOff++];
                }
            }

            public void Init_dec(BigInteger userD, ECPoint c1)
            {
                p2 = c1.Multiply(userD).Normalize();
                decrypting = true;
                Reset();
            }

            public void Decrypt(byte[] data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (keyOff == key.Length)
                        NextKey();
                    data[i] ^= key[keyOff++];
                }
                sm3c3.BlockUpdate(data, 0, data.Length);
            }

            //C3 = SM3(x2 || M || y2)：加密时写入 c3，解密时与收到的 c3 比较，不符则抛出异常
            public void Dofinal(byte[] c3)
            {
                byte[] p = p2.AffineYCoord.GetEncoded();
                sm3c3.BlockUpdate(p, 0, p.Length);
                byte[] hash = new byte[32];
                sm3c3.DoFinal(hash, 0);
                // Reset re-primes both digests from the same point and restarts ct at 1, so the
                // cipher can run again. On encryption c3 needs room for 32 bytes; on decryption a
                // mismatch throws InvalidCipherTextException.
                Reset();
                if (!decrypting)
                    Array.Copy(hash, c3, hash.Length);
                else if (!Org.BouncyCastle.Utilities.Arrays.ConstantTimeAreEqual(c3, hash))
                    throw new Org.BouncyCastle.Crypto.InvalidCipherTextException("SM2密文校验失败");
            }
        }
    }
}
