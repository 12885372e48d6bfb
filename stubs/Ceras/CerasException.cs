// Replacement for Ceras's exception type, thrown by the generated formatters and the serializer.
using System;

namespace Ceras.Exceptions
{
    /// <summary>
    /// Thrown for data that cannot be written or read: unknown types, unknown member mappings,
    /// truncated or malformed input.
    /// </summary>
    public class CerasException : Exception
    {
        public CerasException(string message) : base(message)
        {
        }

        public CerasException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
