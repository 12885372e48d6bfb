/*
 * HTTP request methods, each member named exactly as its verb.
 */
namespace PRILALIO.SDK.Network.Enums
{
	public enum RESTMethod
	{
		GET,
		PUT,
		POST,
		DELETE,
		PATCH
	}
}
