/*
 * Factory for RequestBuilder instances and for typed or untyped PRILALIOResponseParser objects
 * built around a Response, each taking optional FlowData.
 */
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    using PRILALIO.SDK.Contracts.Attributes;

    [Preserve]
    internal interface IRequestBuilderAndResponseParserFactory
    {
        RequestBuilder CreateRequestBuilder(
            FlowData fd = null);

        /// <summary>
        /// T must derive from HTTPBodyBase. hasJSONBody defaults to true in both overloads, so
        /// responses without a JSON body need false passed explicitly.
        /// </summary>
        PRILALIOResponseParser<T> CreateResponseParser<T>(
            Response response,
            FlowData fd = null,
            bool hasJSONBody = true) where T : HTTPBodyBase;

        PRILALIOResponseParser CreateResponseParser(
            Response response,
            FlowData fd = null,
            bool hasJSONBody = true);
    }
}
