/*
 * Holds a details update in which each field may be left unset and reuses the sign-up details
 * shape. Null enum and date values become null strings instead of default values. Set values are
 * formatted the same way sign-up formats them.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Account.Models;

internal class UpdateAccountDetailsInputData
{
	/// <summary>
	/// Nullable, so a caller can leave the value out; the nullable form goes straight to the tag
	/// conversion.
	/// </summary>
	internal Language? Language { get; set; }

	internal Country? Country { get; set; }

	internal DateTime? DateOfBirth { get; set; }

	internal string FirstName { get; set; }

	internal string LastName { get; set; }

	internal string AddressLine1 { get; set; }

	internal string AddressLine2 { get; set; }

	internal string City { get; set; }

	internal string State { get; set; }

	internal string ZipCode { get; set; }

	internal AccountCreateDetailsRequest ToAccountCreateDetailsRequest()
	{
		// Language is sent as the IETF tag, as sign-up sends it.
		string language2 = Language.ToIetfTagLanguageString();
		Country? country = Country;
		// A null Country gives a null string; otherwise the enum member name is used.
		string country2 = ((!country.HasValue) ? ((string)null) : country.GetValueOrDefault().ToString());
		DateTime? dateOfBirth = DateOfBirth;
		// A null date gives null; for example, 1985-12-01 becomes "1985-12-01" under the default
		// culture.
		string dateOfBirth2 = ((!dateOfBirth.HasValue) ? ((string)null) : dateOfBirth.GetValueOrDefault().ToString("yyyy-MM-dd", Contracts.StandardConstantValues.Defaults.Culture));
		return new AccountCreateDetailsRequest
		{
			language = language2,
			country = country2,
			dateOfBirth = dateOfBirth2,
			firstName = FirstName,
			lastName = LastName,
			addressLine1 = AddressLine1,
			addressLine2 = AddressLine2,
			city = City,
			state = State,
			zipCode = ZipCode
		};
	}
}
