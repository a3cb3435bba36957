/*
 * Wraps native SM4 block-cipher routines from sm4c.dll and adds PKCS#7-style padding, random key
 * generation and Base64 ECB helpers. Encryption pads the data to a multiple of 16 bytes, sets
 * encryption round keys into a context, runs ECB over the whole buffer and Base64-encodes the
 * result. Decryption runs the same steps in reverse: Base64-decode, check the length is a nonzero
 * multiple of 16, set decryption keys, run ECB decrypt, then check and strip the padding. The
 * context is filled by the native setkey call, so that call must come before the crypt call on the
 * same context.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace PdfSigner
{
    class HxSM4CHelper
    {
        /// <summary>
        /// Matches the native context layout and is passed by ref, so the native setkey calls fill
        /// mode and the 32 round keys in place; the fixed buffer requires compiling with unsafe
        /// code enabled.
        /// </summary>
        public struct sm4_context
        {
            public int mode;	        //1 encrypt 0 decrypt
            public unsafe fixed uint sk[32];              //round key
        };
        public const int SM4_ENCRYPT = 1;
        public const int SM4_DECRYPT = 0;
        [DllImport("sm4c.dll")]
        public static extern void sm4_setkey_enc(ref sm4_context ctx, byte[] key);
        [DllImport("sm4c.dll")]
        public static extern void sm4_setkey_dec(ref sm4_context ctx, byte[] key);
        [DllImport("sm4c.dll")]
        public static extern void sm4_crypt_ecb(ref sm4_context ctx, int mode, int length, byte[] input, byte[] output);

        [DllImport("sm4c.dll")]
        public static extern void sm4_crypt_cbc(ref sm4_context ctx, int mode, int length, byte[] iv, byte[] input, byte[] output);

        /// <summary>
        /// Any mode other than SM4_ENCRYPT strips padding. Example: a 20-byte input gets size
        /// 16-(20%16)=12 and becomes 32 bytes ending in twelve bytes of value 12. A 32-byte input
        /// gets a full extra block of sixteen 16s. Null input returns null.
        /// </summary>
        public static byte[] SM4_Padding(byte[] input, int mode)
        {
            if (input == null) return null;
            byte[] output = null;
            if (mode == SM4_ENCRYPT)
            {
                int size = 16 - (input.Length % 16);
                output = new byte[input.Length + size];
                Array.Copy(input, 0, output, 0, input.Length);
                for (int i = 0; i < size; i++)
                {
                    output[input.Length + i] = (byte)size;
                }
            }
            else
            {
                // Encrypted output is always whole blocks of at least 16 bytes, so any other
                // length cannot be valid padded data.
                if (input.Length == 0 || input.Length % 16 != 0)
                {
                    throw new CryptographicException("Invalid SM4 data length.");
                }
                // The last byte gives the pad count, and each of the last size bytes must equal
                // it. A wrong key usually breaks this and ends in a CryptographicException.
                int size = input[input.Length - 1];
                if (size < 1 || size > 16)
                {
                    throw new CryptographicException("Invalid SM4 padding.");
                }
                for (int i = input.Length - size; i < input.Length; i++)
                {
                    if (input[i] != size)
                    {
                        throw new CryptographicException("Invalid SM4 padding.");
                    }
                }
                output = new byte[input.Length - size];
                Array.Copy(input, 0, output, 0, input.Length - size);
            }
            return output;
        }
        /// <summary>
        /// Produces a 128-bit key, the SM4 key size, from the cryptographic random generator.
        /// </summary>
        public static byte[] GenSM4Key()
        {
            byte[] _key2 = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(_key2);
            }
            return _key2;
        }
        /// <summary>
        /// data must not be null: SM4_Padding returns null for it, and the Length read would then
        /// throw. The key array goes to the native code unchanged.
        /// </summary>
        public static string EncyptPaddingECB(byte[] key, byte[] data)
        {
            sm4_context context = new sm4_context();
            byte[] SM4_padding_encrypt_bytes = SM4_Padding(data, SM4_ENCRYPT);
            byte[] SM4_output_bytes = new byte[SM4_padding_encrypt_bytes.Length];

            // The round keys must be set before the ECB call. Encryption output is the same length
            // as the padded input.
            sm4_setkey_enc(ref context, key);
            sm4_crypt_ecb(ref context, SM4_ENCRYPT, SM4_padding_encrypt_bytes.Length, SM4_padding_encrypt_bytes, SM4_output_bytes);
            string SM4_encrypted_string = Convert.ToBase64String(SM4_output_bytes);
            return SM4_encrypted_string;
        }

        /// <summary>
        /// Malformed Base64 makes Convert.FromBase64String throw FormatException before any SM4
        /// work is done.
        /// </summary>
        public static byte[] DecyptPaddingECB(byte[] key, string encdata)
        {
            sm4_context context = new sm4_context();
            byte[] SM4_encrypted_bytes = Convert.FromBase64String(encdata);
            // Checked before the native call so that the native routine only gets whole 16-byte
            // blocks.
            if (SM4_encrypted_bytes.Length == 0 || SM4_encrypted_bytes.Length % 16 != 0)
            {
                throw new CryptographicException("Invalid SM4 data length.");
            }
            byte[] SM4_decrypt_padding_bytes = new byte[SM4_encrypted_bytes.Length];
            HxSM4CHelper.sm4_setkey_dec(ref context, key);
            HxSM4CHelper.sm4_crypt_ecb(ref context, HxSM4CHelper.SM4_DECRYPT, SM4_encrypted_bytes.Length, SM4_encrypted_bytes, SM4_decrypt_padding_bytes);
            // Removes and verifies the padding. The returned array is shorter than the ciphertext
            // by 1 to 16 bytes.
            SM4_decrypt_padding_bytes = HxSM4CHelper.SM4_Padding(SM4_decrypt_padding_bytes, HxSM4CHelper.SM4_DECRYPT);
            return SM4_decrypt_padding_bytes;
        }
    }
}
