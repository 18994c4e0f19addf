using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DG.Utils {
    public static class File {
        /// <summary>
        /// The full path of a file in the form that other machines reach it by: on Windows a path
        /// on a mapped drive (X:\dir\f) becomes \\server\share\dir\f; any other path is the full
        /// local path.
        /// </summary>
        public static string GetUNCPath(string sPath) {
            string sFull = Path.GetFullPath(sPath);
            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT || sFull.Length < 2 || sFull[1] != ':')
                return sFull;
            StringBuilder sb = new StringBuilder(512);
            int iLen = sb.Capacity;
            if (WNetGetConnection(sFull.Substring(0, 2), sb, ref iLen) != 0) return sFull;
            return sb.ToString().TrimEnd('\\') + sFull.Substring(2);
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string sLocalName, StringBuilder sbRemoteName, ref int iLength);
    }
}
