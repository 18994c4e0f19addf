/*
 * Signals a failed pre-condition through the four usual exception constructors, the protected one
 * serving deserialization. A null message given to the string-only constructor becomes an empty
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace DG.EA.BL.domain.exceptions
{
    [Serializable]
    public class FailedPreConditionException : Exception
    {
        public FailedPreConditionException()
        {
        }

        public FailedPreConditionException(string message)
            : base(message ?? "")
        {
        }

        public FailedPreConditionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FailedPreConditionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
