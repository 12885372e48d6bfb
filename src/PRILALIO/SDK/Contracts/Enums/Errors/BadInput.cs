/*
 * Error subcodes for bad input: general bad input or invalid data.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum BadInput
	{
		BadInput = 0,
		InvalidData = 1
	}
}
