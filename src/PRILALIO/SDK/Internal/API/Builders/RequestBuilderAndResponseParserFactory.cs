/*
 * Hands out request builders and response parsers that all share the Context given at
 * construction; each factory method can also attach an optional FlowData.
 */
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.API.Builders
{
	internal class RequestBuilderAndResponseParserFactory : IRequestBuilderAndResponseParserFactory
	{
		private readonly Context _context;

		public
		RequestBuilderAndResponseParserFactory(Context context)
		{
			_context = context;
		}

		public RequestBuilder
		CreateRequestBuilder(FlowData fd = null)
		{
			return new RequestBuilder(_context, fd);
		}

		/// <summary>
		/// hasJSONBody defaults to true and goes to the parser unchanged. This typed variant
		/// restricts T to HTTPBodyBase, and the untyped overload below takes the same arguments.
		/// </summary>
		public PRILALIOResponseParser<T>
		CreateResponseParser<T>(Response response, FlowData fd = null, bool hasJSONBody = true)
		where T : HTTPBodyBase
		{
			return new PRILALIOResponseParser<T>(_context, response, hasJSONBody, fd);
		}

		public PRILALIOResponseParser
		CreateResponseParser(Response response, FlowData fd = null, bool hasJSONBody = true)
		{
			return new PRILALIOResponseParser(_context, response, hasJSONBody, fd);
		}
	}
}
