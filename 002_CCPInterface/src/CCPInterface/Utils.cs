using System;
using System.Data.Common;
using Newtonsoft.Json;

namespace CCPInterface {
    /// <summary>Company settings ("registry") of the plug-in in CoSystem..CoCompanyRegValues.</summary>
    internal static class Utils {
        /// <summary>
        /// The SQL that stores one company value, replacing the old one; the caller joins several
        /// and runs them as one command.
        /// </summary>
        internal static string SetRegValue(string sName, string sValue, string sCompanyID) {
            return "DELETE FROM CoSystem..CoCompanyRegValues WHERE CompanyID = " + Quote(sCompanyID) + " AND [Name] = " + Quote(sName) + "\r\n" +
                   "INSERT INTO CoSystem..CoCompanyRegValues (CompanyID, [Name], [Value]) VALUES (" + Quote(sCompanyID) + ", " + Quote(sName) + ", " + Quote(sValue) + ")";
        }

        /// <summary>Identifies the server and database the settings were saved on.</summary>
        internal static string GetSID(DbConnection con) {
            return con.DataSource + "\\" + con.Database;
        }

        private static string Quote(string s) => "N'" + (s ?? "").Replace("'", "''") + "'";
    }

    internal static class StringManip {
        /// <summary>The value as text; null and DBNull give "".</summary>
        internal static string StringNZ(object o) => (o == null || o is DBNull) ? "" : o.ToString();
    }

    internal static class SageUtils {
        internal static string StringNZ(object o) => StringManip.StringNZ(o);

        /// <summary>A gateway code as a number; text that is not a number gives OTHER_ERROR.</summary>
        internal static int GetIntFromString(string s) {
            int i;
            return int.TryParse((s ?? "").Trim(), out i) ? i : (int)SageRC.OTHER_ERROR;
        }

        /// <summary>The ChargeAccountTypeID for the gateway's payment type of a card.</summary>
        internal static Globals.ChargeAccountTypeE GetChargeMethodTypeID(string sPaymentTypeID) {
            switch ((sPaymentTypeID ?? "").Trim().ToUpper()) {
                case "VISA": return Globals.ChargeAccountTypeE.Visa;
                case "AMEX": return Globals.ChargeAccountTypeE.Amex;
                case "DISC": return Globals.ChargeAccountTypeE.Discover;
                default: return Globals.ChargeAccountTypeE.MasterCard;
            }
        }

        /// <summary>The JSON body of a Direct API request, indented by two spaces, without null members.</summary>
        internal static string serialize(object o) {
            return JsonConvert.SerializeObject(o, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
