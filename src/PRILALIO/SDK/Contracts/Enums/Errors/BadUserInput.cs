/*
 * Two error codes with explicit values, UA = 0 and InvalidEmail = 1.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum BadUserInput
	{
		UA = 0,
		InvalidEmail = 1
	}
}
