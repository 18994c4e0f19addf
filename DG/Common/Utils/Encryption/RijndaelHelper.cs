/*
 * Turns a pass phrase into a 256-bit key once, in the constructor, and uses it for every later
 * Encrypt and Decrypt call. Encrypt prepends a fresh IV to each cipher text, and Decrypt reads
 * that IV back from the front before decrypting the rest.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DG.Common.Utils.Encryption {
    /// <summary>
    /// Encrypts and decrypts text with Rijndael (AES) under a key derived from a pass phrase.
    /// The result is Base64 text: a random IV followed by the cipher text.
    /// </summary>
    public class RijndaelHelper {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("DG.Common.RijndaelHelper");
        private readonly byte[] _key;

        public RijndaelHelper(string sPassPhrase) {
            // PBKDF2 with the fixed salt and 1000 iterations gives the same 32 bytes for the same
            // phrase, so separate instances built from one phrase can read each other's output; a
            // null phrase counts as empty.
            using (var derive = new Rfc2898DeriveBytes(sPassPhrase ?? string.Empty, Salt, 1000))
                _key = derive.GetBytes(32);
        }

        public string Encrypt(string sPlainText) {
            if (string.IsNullOrEmpty(sPlainText)) return sPlainText;
            using (var alg = Create()) {
                // A new random IV on each call makes the same text encrypt differently each time.
                alg.GenerateIV();
                using (var ms = new MemoryStream()) {
                    // The IV goes first so that Decrypt can find it.
                    ms.Write(alg.IV, 0, alg.IV.Length);
                    // Disposing the CryptoStream writes the final padded block, which is why
                    // ToArray is called only after this block closes.
                    using (var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write)) {
                        byte[] data = Encoding.UTF8.GetBytes(sPlainText);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string Decrypt(string sCipherText) {
            // Null or empty input comes back unchanged, mirroring Encrypt.
            if (string.IsNullOrEmpty(sCipherText)) return sCipherText;
            byte[] data = Convert.FromBase64String(sCipherText);
            using (var alg = Create()) {
                // A 128-bit block gives a 16-byte IV taken from the start of the data.
                byte[] iv = new byte[alg.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                alg.IV = iv;
                // The cipher text is whatever follows the IV.
                using (var ms = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        private SymmetricAlgorithm Create() {
            var alg = new RijndaelManaged { BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            alg.Key = _key;
            return alg;
        }
    }
}
