/*
 * Writes activity-log entries to System.Diagnostics.Trace, choosing the error, warning or
 * information level from the entry type.
 */
using System.Diagnostics;

namespace DG.Common.Diagnostics {
    /// <summary>The application's activity log: entries go to the trace listeners that the config sets.</summary>
    public static class EventLog {
        public static void ActivityLogEntry(EventLogEntryType eType, string sMessage, string sDetails) {
            // Details follow the message after one space, e.g. "Saved" and "ID 5" give "Saved ID
            // 5"; null or empty details leave the message alone.
            string sText = string.IsNullOrEmpty(sDetails) ? sMessage : sMessage + " " + sDetails;
            switch (eType) {
                case EventLogEntryType.Error:
                // A failure audit is logged at error level.
                case EventLogEntryType.FailureAudit:
                    Trace.TraceError(sText);
                    break;
                case EventLogEntryType.Warning:
                    Trace.TraceWarning(sText);
                    break;
                // Information, success audits and any other value go out as information.
                default:
                    Trace.TraceInformation(sText);
                    break;
            }
        }
    }
}
