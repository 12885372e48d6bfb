/*
 * Maps a disk I/O error to an internal error, boxed as Enum: OutOfSpace becomes DiskFullError,
 * NotAllowed becomes DiskPermissionError and every other value becomes FileIOError.
 */
using System;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ErrorExtensions
    {
        public static Enum ToInternalError(this DiskIOError error)
        {
            switch (error)
            {
                case DiskIOError.OutOfSpace:
                    return InternalError.DiskFullError;
                case DiskIOError.NotAllowed:
                    return InternalError.DiskPermissionError;
                default:
                    return InternalError.FileIOError;
            }
        }
    }
}
