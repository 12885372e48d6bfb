/*
 * Exception that takes no arguments and always carries the same fixed message.
 */
using System;

namespace PRILALIO.SDK.Contracts.Exceptions
{
    public class PathIsolationFailedException : Exception
    {
        public PathIsolationFailedException() : base("The SDK failed to get an isolated (per user) default root path, please set DiskIORoot in the config and re-run Context.Create") { }
    }
}
