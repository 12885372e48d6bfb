/*
 * Fills a GetDetailsResult from a GetDetailsResponse, then returns the same instance it changed,
 * so the call can be chained as an extension method. Every string passes through ulp first. The
 * creation date and date of birth go through HelperExtensionMethods.ParseDateTime, which also gets
 * the optional logger and flow data. The account section is copied first and the accountDetails
 * section second. A null section ends the mapping at that point, and the remaining fields keep
 * whatever values they already had.
 */
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Service.Account.Response;
using PRILALIO.SDK.Util;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Mapper
{
	internal static class AccountMapper
	{
		internal static GetDetailsResult FromGetDetailsResponse(
			this GetDetailsResult details,
			GetDetailsResponse response,
			ILogger logger = null,
			FlowData fd = null)
		{
			// Returns null for null, empty or whitespace-only input and for the exact string "ul";
			// any other value comes back unchanged.
			string ulp(string input)
			{
				if(string.IsNullOrWhiteSpace(input) || string.IsNullOrEmpty(input) || input == "ul")
				{
					return null;
				}
				return input;
			}

			if(response.account == null)
			{
				return details;
			}

            details.Email = ulp(response.account.email);
            details.IsEmailVerified = response.account.isEmailVerified;
            details.CreationDate =
	            HelperExtensionMethods.ParseDateTime(
		            input: ulp(response.account.creationDate),
		            timeDescriptor: "creation date",
		            serviceName: "GetDetailsResult",
		            functionName: nameof(AccountMapper),
		            logger: logger,
		            fd: fd);
            details.Referer = ulp(response.account.referer);
            details.Source = ulp(response.account.source);

			if(response.accountDetails == null)
			{
				return details;
			}

            // GetLanguage and GetCountry still run when ulp yields null, so for blank input those
            // extensions receive null.
            details.Language = ulp(response.accountDetails.language).GetLanguage();
            details.Country = ulp(response.accountDetails.country).GetCountry();
            details.FirstName = ulp(response.accountDetails.firstName);
            details.LastName = ulp(response.accountDetails.lastName);
            details.AddressLine1 = ulp(response.accountDetails.addressLine1);
            details.AddressLine2 = ulp(response.accountDetails.addressLine2);
            details.City = ulp(response.accountDetails.city);
            details.State = ulp(response.accountDetails.state);
            details.ZipCode = ulp(response.accountDetails.zipCode);
            details.DateOfBirth =
	            HelperExtensionMethods.ParseDateTime(
		            input: ulp(response.accountDetails.dateOfBirth),
		            timeDescriptor: "date of birth",
		            serviceName: "GetDetailsResult",
		            functionName: nameof(AccountMapper),
		            logger: logger,
		            fd: fd);

			return details;
		}
	}
}
