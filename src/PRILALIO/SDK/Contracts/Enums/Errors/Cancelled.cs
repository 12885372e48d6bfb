/*
 * Cancellation subcodes: zero is NotSet, and ByUser marks a user cancel.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum Cancelled
	{
		NotSet = 0,
		ByUser = 1
	}
}
