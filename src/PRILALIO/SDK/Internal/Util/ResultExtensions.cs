/*
 * Copies Error, RequestId and Success from any Result into a new instance of the requested Result
 * subtype; nothing else is carried over.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ResultExtensions
    {
        internal static T CastTo<T>(this Result result) where T : Result, new()
        {
            var newResult = new T();
            
            newResult.Error = result.Error;
            newResult.RequestId = result.RequestId;
            newResult.Success = result.Success;

            return newResult;
        }
    }
}
