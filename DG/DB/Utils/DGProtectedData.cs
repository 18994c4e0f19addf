using System;
using System.Security.Cryptography;

namespace DG.DB.Utils {
    /// <summary>
    /// A protected value (such as a user's password) as it is kept: only a one-way hash, under a
    /// category and a key (the user ID).
    /// </summary>
    public class DGProtectedDataValue {
        public enum enmCategory { CoUserPassword = 1 }

        public enmCategory Category { get; }
        public string Key { get; }
        public DGProtectedData.enEncType EncType { get; }
        /// <summary>The kept form: base64 salt and hash joined by ':'.</summary>
        internal string Protected { get; private set; }

        /// <summary>Protects the plain value with the one-way encoding given.</summary>
        public DGProtectedDataValue(enmCategory category, string sKey, DGProtectedData.enEncType encType, string sValue) {
            Category = category;
            Key = sKey;
            EncType = encType;
            Protected = DGProtectedData.Protect(sValue, NewSalt());
        }

        private DGProtectedDataValue(enmCategory category, string sKey, DGProtectedData.enEncType encType) {
            Category = category;
            Key = sKey;
            EncType = encType;
        }

        /// <summary>A value as it was read back from the store.</summary>
        internal static DGProtectedDataValue Kept(enmCategory category, string sKey, DGProtectedData.enEncType encType, string sProtected) =>
            new DGProtectedDataValue(category, sKey, encType) { Protected = sProtected };

        private static byte[] NewSalt() {
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return salt;
        }
    }

    /// <summary>
    /// The protected-data store: the table CoProtectedData (Category, DataKey, EncType,
    /// ProtectedValue) of the current database.
    /// </summary>
    public class DGProtectedData {
        public enum enEncType { Pbkdf2 = 1 }
        public const enEncType enPreferredOneWayEncType = enEncType.Pbkdf2;
        private const int Iterations = 10000;

        public static DGProtectedData Instance { get; } = new DGProtectedData();

        /// <summary>The requesting application, as TestValue takes it.</summary>
        public static string ParseContext(string sAppName) => (sAppName ?? string.Empty).Trim();

        internal static string Protect(string sValue, byte[] salt) {
            using (var kdf = new Rfc2898DeriveBytes(sValue ?? string.Empty, salt, Iterations))
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(kdf.GetBytes(32));
        }

        /// <summary>Writes the value, replacing the one kept under its category and key.</summary>
        public void Set(DGProtectedDataValue value) {
            var sql = new SQLStatement("CoProtectedData");
            sql.addInt("EncType", (int)value.EncType);
            sql.addString("ProtectedValue", value.Protected);
            sql.Where.Append("Category = [@Category] AND DataKey = [@DataKey]");
            sql.Where.addInt("@Category", (int)value.Category);
            sql.Where.addString("@DataKey", value.Key);
            if (Connection.ExecuteStatement(sql, SQLStatement.StatementType.Update, false) == 0) {
                sql.addInt("Category", (int)value.Category);
                sql.addString("DataKey", value.Key);
                Connection.ExecuteStatement(sql, SQLStatement.StatementType.Insert, false);
            }
        }

        /// <summary>The value kept under the category and key; null when there is none.</summary>
        public DGProtectedDataValue Get(DGProtectedDataValue.enmCategory category, string sKey) {
            var sql = new SQLString("SELECT EncType, ProtectedValue FROM CoProtectedData WHERE Category = [@Category] AND DataKey = [@DataKey]");
            sql.addInt("@Category", (int)category);
            sql.addString("@DataKey", sKey);
            DGProtectedDataValue value = null;
            if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
                value = DGProtectedDataValue.Kept(category, sKey, (enEncType)rs.FieldValueInt("EncType"), rs.FieldValueString("ProtectedValue"));
            Connection.CloseResults(rs);
            return value;
        }

        /// <summary>
        /// True when the candidate matches the kept value of that key. With nothing kept, only an
        /// empty candidate matches.
        /// </summary>
        public bool TestValue(string sContext, string sKey, DGProtectedDataValue stored, string sCandidate) {
            if (stored == null) return string.IsNullOrEmpty(sCandidate);
            if (stored.Key != sKey) return false;
            string[] parts = stored.Protected.Split(':');
            return parts.Length == 2 && Protect(sCandidate, Convert.FromBase64String(parts[0])) == stored.Protected;
        }
    }
}
