using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DG.Utils.operatingsystem {
    /// <summary>
    /// The operating-system calls of the business layer: the shell's file name and type, and the
    /// machine's time zone. On Windows the shell is asked; elsewhere the answers come from the
    /// file name and from .NET's TimeZoneInfo.
    /// </summary>
    public class WinBL {
        public static readonly WinBL Instance = new WinBL();

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        /// <summary>Fills the display name and type name ("PDF File") of the file named by sPath.</summary>
        public IntPtr SHGetFileInfo(string sPath, uint dwFileAttributes, ref SHFILEINFO sfi, uint cbFileInfo, uint uFlags) {
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
                return NativeSHGetFileInfo(sPath, dwFileAttributes, ref sfi, cbFileInfo, uFlags);
            sfi.szDisplayName = Path.GetFileName(sPath);
            string sExt = Path.GetExtension(sPath).TrimStart('.').ToUpperInvariant();
            sfi.szTypeName = sExt.Length == 0 ? "File" : sExt + " File";
            return new IntPtr(1);
        }

        [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeSHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        public struct SYSTEMTIME {
            public short wMonth;
        }

        /// <summary>The machine's time zone: Bias in minutes (UTC = local time + Bias) and the start of daylight time.</summary>
        public class TIME_ZONE_INFORMATION {
            public int Bias;
            public SYSTEMTIME DaylightDate;

            /// <summary>Reads the zone; returns 0 (no daylight time), 1 (standard time now) or 2 (daylight time now).</summary>
            public int GetTimeZoneInformation() {
                TimeZoneInfo tz = TimeZoneInfo.Local;
                DateTime now = DateTime.Now;
                Bias = -(int)tz.BaseUtcOffset.TotalMinutes;
                DaylightDate = new SYSTEMTIME();
                foreach (TimeZoneInfo.AdjustmentRule r in tz.GetAdjustmentRules())
                    if (r.DateStart <= now && r.DateEnd >= now) DaylightDate.wMonth = (short)r.DaylightTransitionStart.Month;
                if (DaylightDate.wMonth == 0) return 0;
                return tz.IsDaylightSavingTime(now) ? 2 : 1;
            }
        }

        /// <summary>One stored revision of an attached file whose content is to be removed.</summary>
        public struct typDBFileCleanup {
            public int lDBFileContentID;
            public int lRevision;
            public string sDisplayName;
            public string sNetworkFilePath;
        }
    }
}
