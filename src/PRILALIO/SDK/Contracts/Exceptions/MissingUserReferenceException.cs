/*
 * Plain exception type that only passes its message to the base Exception.
 */
using PRILALIO.SDK.Contracts.Configuration;
using System;

namespace PRILALIO.SDK.Contracts.Exceptions
{
    public class MissingUserReferenceException : Exception
    {
        public MissingUserReferenceException(string message): base(message) { }
    }
}
