/*
 * Duplicate-entry subcodes: the account or the document already exists.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum DuplicateEntry
	{
		AccountExists = 0,
		DocumentExists = 1
	}
}
