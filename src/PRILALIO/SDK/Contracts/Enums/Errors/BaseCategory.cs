/*
 * Top-level error categories numbered 0 to 16 explicitly, so each value stays fixed even if
 * members are reordered.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum BaseCategory
	{
		NotAuthorized = 0,
		NotFound = 1,
		BadInput = 2,
		BadUserInput = 3,
		InvalidInput = 4,
		DuplicateEntry = 5,
		Nintendo = 6,
		Xbox = 7,
		InternalError = 8,
		InvalidState = 9,
		InvalidNetworkResponse = 10,
		Mods = 11,
		Forbidden = 12,
		GoogleAndroid = 13,
		Psn = 14,
		Cancelled = 15,
		Undefined = 16
	}
}
