/*
 * Signals that something was not found through the four usual exception constructors, the
 * protected one serving deserialization; unlike the condition exceptions, the message reaches the
 * base unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace DG.EA.BL.domain.exceptions
{
    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }

        public NotFoundException(string message)
            : base(message)
        {
        }

        public NotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected NotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
