using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Network;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Util
{
    /// <summary>
    /// Response parser that handles any error as Success, as long as there is a valid deserialized body at the end.
    /// Do not use this parser if your model requires 'result' = 'OK' to succeed!
    /// </summary>
    /// <typeparam name="T">A class that extends HTTPBodyBase</typeparam>
    internal class StrictHttpCodePRILALIOResponseParser<T> : PRILALIOResponseParser<T> where T : HTTPBodyBase
    {
        internal StrictHttpCodePRILALIOResponseParser(Context context, Response response, bool hasJSONBody = true, FlowData fd = null)
            : base(context, response, hasJSONBody, fd) { }

        /// <summary>
        /// Status 200 alone is enough, so a 200 whose result is not "OK", or whose body failed to
        /// parse, still passes here; GetResultObject still fails on malformed JSON.
        /// </summary>
        public override bool IsSuccess()
        {
            return _httpResponse?.StatusCode == 200 || base.IsSuccess();
        }
    }

    /// <summary>
    /// Response parser that handles any error as Success, as long as there is a valid deserialized body at the end.
    /// Do not use this parser if your model requires 'result' = 'OK' to succeed!
    /// </summary>
    internal class StrictHttpCodePRILALIOResponseParser : PRILALIOResponseParser
    {
        internal StrictHttpCodePRILALIOResponseParser(Context context, Response response, bool hasJSONBody = true, FlowData fd = null)
            : base(context, response, hasJSONBody, fd) { }

        /// <summary>
        /// Same rule as the generic parser: a 200 status short-circuits the base checks.
        /// </summary>
        public override bool IsSuccess()
        {
            return _httpResponse?.StatusCode == 200 || base.IsSuccess();
        }
    }
}
