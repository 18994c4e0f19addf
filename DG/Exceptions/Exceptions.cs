using System;

namespace DG.Exceptions {
    /// <summary>An error whose message is meant for the user, such as a failed validation.</summary>
    public class InformationalException : ApplicationException {
        public InformationalException(string sMessage) : base(sMessage) { }
        public InformationalException(string sMessage, Exception inner) : base(sMessage, inner) { }
    }

    /// <summary>A user-facing error after which the program can't go on.</summary>
    public class FatalInformationalException : InformationalException {
        public FatalInformationalException(string sMessage) : base(sMessage) { }
        public FatalInformationalException(string sMessage, Exception inner) : base(sMessage, inner) { }
    }

    /// <summary>The user lacks the rights for the requested operation.</summary>
    public class InsufficientRightsException : InformationalException {
        public InsufficientRightsException(string sMessage) : base(sMessage) { }
    }

    /// <summary>An internal consistency check failed: a fault in the program, not in the input.</summary>
    public class AssertionFailedException : ApplicationException {
        public AssertionFailedException(string sMessage) : base(sMessage) { }
    }

    public class GeneralException : ApplicationException {
        public GeneralException(string sMessage) : base(sMessage) { }
    }

    /// <summary>A setup or internal error after which the operation can't go on.</summary>
    public class FatalException : ApplicationException {
        public FatalException(string sMessage) : base(sMessage) { }
    }

    public static class Utils {
        /// <summary>
        /// The exception to rethrow from a catch block: ex itself, or, with sAdditionalInfo, a new
        /// exception of the same kind (user-facing or not) whose message adds that text and whose
        /// inner exception is ex.
        /// </summary>
        public static Exception ReissuedException(this Exception ex, string sAdditionalInfo = null) {
            if (string.IsNullOrEmpty(sAdditionalInfo)) return ex;
            string sMessage = ex.Message + sAdditionalInfo;
            return ex is InformationalException ? new InformationalException(sMessage, ex) : new ApplicationException(sMessage, ex);
        }
    }
}
