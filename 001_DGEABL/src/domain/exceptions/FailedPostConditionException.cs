/*
 * Signals a failed post-condition through the four usual exception constructors, the protected one
 * serving deserialization. A null message given to the string-only constructor becomes an empty
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace DG.EA.BL.domain.exceptions
{
    [Serializable]
    public class FailedPostConditionException : Exception
    {
        public FailedPostConditionException()
        {
        }

        public FailedPostConditionException(string message)
            : base(message ?? "")
        {
        }

        public FailedPostConditionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FailedPostConditionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
