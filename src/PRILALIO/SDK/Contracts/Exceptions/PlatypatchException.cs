/*
 * Plain exception type with a message-only constructor and another that also wraps an inner
 * exception.
 */
using System;

namespace PRILALIO.SDK.Contracts.Exceptions
{
    public class PlatypatchException : Exception
    {
        public PlatypatchException(string message) : base(message) { }

        public PlatypatchException(string message, Exception innerException) : base(message, innerException) { }
    }
}
