/*
 * Converts a FileIOStatus into a Result. On success the error is null; on failure the error holds
 * the mapped error code, the status message and an empty third argument.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
    internal static class ResultMappers
    {
        public static Result ToResult(this FileIOStatus fileIoStatus)
        {
            return new Result
            {
                Success = fileIoStatus.Success,
                Error = fileIoStatus.Success
                    ? null
                    : new Error(fileIoStatus.ErrorCode.ToInternalError(), fileIoStatus.Message, string.Empty)
            };
        }

        /// <summary>
        /// Builds the base Result first, then hands it to CastTo&lt;T&gt; for a Result subtype with
        /// a parameterless constructor.
        /// </summary>
        public static T ToResult<T>(this FileIOStatus fileIoStatus) where T : Result, new()
        {
            return fileIoStatus.ToResult().CastTo<T>();
        }
    }
}
