using System;
using System.Diagnostics;

namespace DG.Utils {
    /// <summary>
    /// Tells the user of a condition that does not stop the work. This library has no window of
    /// its own, so the message goes to the trace listeners that the host program sets up.
    /// </summary>
    public static class ErrMod {
        public static void DisplayInfo(string sMessage) => Trace.TraceInformation(sMessage);
        public static void DisplayError(Exception e) => Trace.TraceError(e.ToString());
    }
}
