/*
 * Result holding a user id, a session token, a trust level, third-party account links and legal
 * documents; subclasses reuse its copy constructor to carry these values over.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	[Preserve]
	public class LoginResult : Contracts.Result
	{
		[Preserve]
		public string UserId { get; set; }

		[Preserve]
		public string SessionToken { get; set; }

		[Preserve]
		public TrustLevel TrustLevel { get; set; }

		[Preserve]
		public ThirdPartyResult ThirdParty { get; set; }

		[Preserve]
		public List<Document> LegalDocuments { get; set; }

		/// <summary>
		/// Starts with Undefined trust and an empty ThirdPartyResult, so links can be read without
		/// a null check; LegalDocuments stays null.
		/// </summary>
		[Preserve]
		public LoginResult() : base()
		{
			TrustLevel = TrustLevel.Undefined;
			ThirdParty = new ThirdPartyResult();
		}

		/// <summary>
		/// Copies references, not contents: ThirdParty and LegalDocuments end up as the same
		/// objects as in login, and the base fields come from the base copy constructor.
		/// </summary>
		[Preserve]
		public LoginResult(LoginResult login) : base(login)
		{
			LegalDocuments = login.LegalDocuments;
			UserId = login.UserId;
			SessionToken = login.SessionToken;
			TrustLevel = login.TrustLevel;
			ThirdParty = login.ThirdParty;
		}
	}
}
