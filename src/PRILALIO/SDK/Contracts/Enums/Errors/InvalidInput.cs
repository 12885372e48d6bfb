/*
 * Invalid-input subcodes; the credential bridge uses AuthMissing and InvalidType.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum InvalidInput
	{
		MissingParameter = 0,
		InvalidType = 1,
		InvalidLength = 2,
		InvalidFormat = 3,
		AuthMissing = 4,
		InvalidHeader = 5
	}
}
