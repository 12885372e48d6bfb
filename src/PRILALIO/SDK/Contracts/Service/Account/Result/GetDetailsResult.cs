/*
 * Result carrying an account's profile fields: email and its verified flag, origin, locale, birth
 * date, name and postal address. The dates are nullable, so an absent value stays null.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	[Preserve]
	public class GetDetailsResult : Contracts.Result
	{
		[Preserve]
		public string Email { get; set; }
		[Preserve]
		public bool IsEmailVerified { get; set; }
		[Preserve]
		public DateTime? CreationDate { get; set; }
		[Preserve]
		public string Referer { get; set; }
		[Preserve]
		public string Source { get; set; }
		/// <summary>
		/// Language and Country are plain enum values, so until assigned they hold the enum's zero
		/// member rather than null.
		/// </summary>
		[Preserve]
		public Language Language { get; set; }
		[Preserve]
		public Country Country { get; set; }
		[Preserve]
		public DateTime? DateOfBirth { get; set; }
		[Preserve]
		public string FirstName { get; set; }
		[Preserve]
		public string LastName { get; set; }
		[Preserve]
		public string AddressLine1 { get; set; }
		[Preserve]
		public string AddressLine2 { get; set; }
		[Preserve]
		public string City { get; set; }
		[Preserve]
		public string State { get; set; }
		[Preserve]
		public string ZipCode { get; set; }
	}
}
