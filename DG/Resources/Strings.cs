using System;
using System.Collections.Generic;
using System.IO;

namespace DG.Resources {
    /// <summary>How StringGet finishes a text: as it is, lower case, or with a trailing mark.</summary>
    public enum Ops { GENERAL = 0, GeneralOp = GENERAL, CasLower, Colon, ColonSpace, INCLUDE_SEMI, endElement }

    /// <summary>
    /// The program's texts, read from Strings.txt (embedded in this assembly): one line a text,
    /// "class TAB key TAB text", where {0}, {1}... take the arguments and \n is a line break.
    /// </summary>
    public static class Strings {
        private static Dictionary<string, string> _table;

        private static Dictionary<string, string> Table {
            get {
                if (_table == null) {
                    var table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    using (Stream s = typeof(Strings).Assembly.GetManifestResourceStream("DG.Resources.Strings.txt"))
                    using (var reader = new StreamReader(s)) {
                        string sLine;
                        while ((sLine = reader.ReadLine()) != null) {
                            string[] parts = sLine.Split(new[] { '\t' }, 3);
                            if (parts.Length == 3) table[parts[0] + "\t" + parts[1]] = parts[2].Replace("\\n", "\n");
                        }
                    }
                    _table = table;
                }
                return _table;
            }
        }

        /// <summary>The text stored for sClassName and sKey; the key itself when none is stored.</summary>
        public static string StringGet(string sClassName, string sKey) {
            return Table.TryGetValue(sClassName + "\t" + sKey, out string sText) ? sText : sKey;
        }

        public static string StringGet(string sClassName, string sKey, Ops op) {
            string sText = StringGet(sClassName, sKey);
            switch (op) {
                case Ops.CasLower: return sText.ToLower();
                case Ops.Colon:
                case Ops.endElement: return sText + ":";
                case Ops.ColonSpace: return sText + ": ";
                case Ops.INCLUDE_SEMI: return sText + ";";
                default: return sText;
            }
        }

        public static string StringGet(string sClassName, string sKey, Ops op, object[] args) {
            string sText = StringGet(sClassName, sKey, op);
            return args == null || args.Length == 0 ? sText : string.Format(sText, args);
        }

        /// <summary>A message text with its arguments put in place of {0}, {1}...</summary>
        public static string MessageStringGet(string sClassName, string sKey, params object[] args) {
            string sText = StringGet(sClassName, sKey);
            return args == null || args.Length == 0 ? sText : string.Format(sText, args);
        }
    }
}
