using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DG.Utils {
    /// <summary>
    /// Encrypts sensitive values (tax numbers, bank and card account numbers) for the binary
    /// columns that hold them. The processed form is the T-SQL binary literal of the cipher text
    /// (0x...), as it is written into SQL and as Connection.LoadBinaryToHex reads it back.
    /// </summary>
    public class CoProcess {
        private static readonly byte[] Key;

        static CoProcess() {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes("DG.Utils.CoProcess", Encoding.ASCII.GetBytes("DG.Utils.CoProcess.Salt"), 1000))
                Key = derive.GetBytes(32);
        }

        /// <summary>The value encrypted (a random IV, then AES-CBC) as a 0x... literal; "" gives a non-empty literal too.</summary>
        public string process(string sPlain) {
            using (SymmetricAlgorithm alg = Create()) {
                alg.GenerateIV();
                using (MemoryStream ms = new MemoryStream()) {
                    ms.Write(alg.IV, 0, alg.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write)) {
                        byte[] data = Encoding.UTF8.GetBytes(sPlain ?? string.Empty);
                        cs.Write(data, 0, data.Length);
                    }
                    return "0x" + BitConverter.ToString(ms.ToArray()).Replace("-", "");
                }
            }
        }

        /// <summary>The plain value of a 0x... literal made by process; an empty literal gives "".</summary>
        public string DeProcess(string sProcessed) {
            string sHex = (sProcessed ?? string.Empty).Trim();
            if (sHex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) sHex = sHex.Substring(2);
            if (sHex.Length == 0) return string.Empty;
            byte[] data = new byte[sHex.Length / 2];
            for (int i = 0; i < data.Length; i++) data[i] = Convert.ToByte(sHex.Substring(2 * i, 2), 16);
            using (SymmetricAlgorithm alg = Create()) {
                byte[] iv = new byte[alg.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                alg.IV = iv;
                using (MemoryStream ms = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cs, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        private static SymmetricAlgorithm Create() =>
            new RijndaelManaged { BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Key };
    }
}
