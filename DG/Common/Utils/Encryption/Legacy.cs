using System;
using System.Text;

namespace DG.Common.Utils.Encryption {
    /// <summary>The older, simple encryption of short stored values such as web passwords.</summary>
    public static class Legacy {
        /// <summary>
        /// Encrypts (bEncrypt) or decrypts sText with sKey. Type 0 stores the text as it is;
        /// type 1 XORs its UTF-8 bytes with the key's bytes and keeps them as Base64.
        /// </summary>
        public static string SimpleCrypt(int iEncType, string sText, string sKey, bool bEncrypt) {
            if (iEncType == 0 || string.IsNullOrEmpty(sText)) return sText;
            if (iEncType != 1) throw new ArgumentOutOfRangeException(nameof(iEncType));
            byte[] key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(sKey) ? " " : sKey);
            byte[] data = bEncrypt ? Encoding.UTF8.GetBytes(sText) : Convert.FromBase64String(sText);
            for (int i = 0; i < data.Length; i++)
                data[i] ^= key[i % key.Length];
            return bEncrypt ? Convert.ToBase64String(data) : Encoding.UTF8.GetString(data);
        }
    }
}
