/*
 * Holds the sign-up input and flattens it into a three-level request body. Credentials and
 * tracking strings go to the top level, personal and address data go into details, and email and
 * marketing settings go into options. Enum and date values are turned into strings on the way.
 */
using System;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Account.Models;

internal class CreateAccountInputData
{
	/// <summary>
	/// Must be set before ToAccountCreateDescRequest runs, because its Email and Password are read
	/// with no null check.
	/// </summary>
	internal EmailAndPasswordCredential EmailAndPassword { get; set; }

	internal Language Language { get; set; }

	internal Country Country { get; set; }

	/// <summary>
	/// Only the date part is sent: for example, 7 March 1990 at 14:00 becomes "1990-03-07" under
	/// the SDK's default culture.
	/// </summary>
	internal DateTime DateOfBirth { get; set; }

	internal string Source { get; set; }

	internal string Referer { get; set; }

	internal string SourceService { get; set; }

	internal string Campaign { get; set; }

	internal string Medium { get; set; }

	internal string Channel { get; set; }

	internal string FirstName { get; set; }

	internal string LastName { get; set; }

	internal string AddressLine1 { get; set; }

	internal string AddressLine2 { get; set; }

	internal string City { get; set; }

	internal string State { get; set; }

	internal string ZipCode { get; set; }

	internal string EmailTemplate { get; set; }

	internal string LandingUrl { get; set; }

	internal string RefererAccount { get; set; }

	/// <summary>
	/// Defaults to false, so an unset flag is sent as false.
	/// </summary>
	internal bool MarketingPermission { get; set; }

	/// <summary>
	/// Each call builds new request objects. Null strings pass through as null, and Country is sent
	/// as its enum member name.
	/// </summary>
	internal AccountCreateDescRequest ToAccountCreateDescRequest()
	{
		return new AccountCreateDescRequest
		{
			email = EmailAndPassword.Email,
			password = EmailAndPassword.Password,
			source = Source,
			referer = Referer,
			sourceService = SourceService,
			campaign = Campaign,
			medium = Medium,
			channel = Channel,
			details = new AccountCreateDetailsRequest
			{
				language = Language.ToIetfTagLanguageString(),
				country = Country.ToString(),
				dateOfBirth = DateOfBirth.ToString("yyyy-MM-dd", Contracts.StandardConstantValues.Defaults.Culture),
				firstName = FirstName,
				lastName = LastName,
				addressLine1 = AddressLine1,
				addressLine2 = AddressLine2,
				city = City,
				state = State,
				zipCode = ZipCode
			},
			options = new AccountCreateOptionsRequest
			{
				emailTemplate = EmailTemplate,
				landingUrl = LandingUrl,
				refererAccount = RefererAccount,
				marketingPermission = MarketingPermission
			}
		};
	}
}
