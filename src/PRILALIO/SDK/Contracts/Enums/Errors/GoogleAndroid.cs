/*
 * Google Android subcodes: sign-in required, client ID required, token fetch error.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum GoogleAndroid
	{
		UserSigninRequired = 0,
		ClientIdRequired = 1,
		TokenFetchError = 2
	}
}
