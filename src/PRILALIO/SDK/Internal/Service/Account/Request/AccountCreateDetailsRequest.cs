/*
 * Personal and address block used by both sign-up and details update; every field is a string, so
 * language, country and birth date arrive already formatted.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request;

[Preserve]
internal class AccountCreateDetailsRequest
{
	[Preserve]
	public string language;

	[Preserve]
	public string country;

	[Preserve]
	public string dateOfBirth;

	[Preserve]
	public string firstName;

	[Preserve]
	public string lastName;

	[Preserve]
	public string addressLine1;

	[Preserve]
	public string addressLine2;

	[Preserve]
	public string city;

	[Preserve]
	public string state;

	[Preserve]
	public string zipCode;
}
