using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Service
{
	/// <summary>
	/// Puts the cached session of the logged-in player into a request, as the
	/// {"session":{"token":"..."}} Authorization header the backend expects.
	/// </summary>
	internal static class SessionRequestExtensions
	{
		internal static async Task<RequestBuilder> SetSessionAuthHeader(this RequestBuilder builder)
		{
			string token = (await builder._context.StateCache.GetSessionData().ConfigureAwait(false)).SessionToken;
			return builder.SetAuthHeader(new SessionAuthModel(token ?? "").ToJson());
		}
	}
}
