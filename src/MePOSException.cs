/*
 * An exception type for this library whose three constructors pass their arguments straight to
 * Exception.
 */
using System;

namespace com.dorbeza.meposconnect
{
    public class MePOSException : Exception
    {
        public MePOSException()
            : base()
        {
        }

        public MePOSException(string message)
            : base(message)
        {
        }

        public MePOSException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
