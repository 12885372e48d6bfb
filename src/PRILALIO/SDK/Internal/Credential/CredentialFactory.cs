/*
 * Picks one third-party credential type from the ThirdParty section of the library config. It
 * returns a newly constructed credential of the first enabled provider, or null if no provider is
 * enabled.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;

namespace PRILALIO.SDK.Internal.Credential
{
	internal class CredentialFactory : ICredentialFactory
	{
		#region Dependencies

		private readonly IContext _context;

		#endregion

		#region Constructor

		public CredentialFactory(IContext context) { _context = context; }

		#endregion

		#region Methods

		/// <summary>
		/// Gets the enabled third party credential from the library config
		/// </summary>
		/// <returns>ICredential</returns>
		public virtual ICredential GetEnabledThirdPartyCredential()
		{
			// The checks run in a fixed order, so when several providers are enabled the first one
			// wins; for example, with both PSN and Xbox enabled the method returns a
			// PsnCredential.
			if (_context.Config.ThirdParty.Psn.Enabled == true)
				return new PsnCredential();

			if (_context.Config.ThirdParty.Xbox.Enabled == true)
				return new XboxLiveCredential();

			if (_context.Config.ThirdParty.Nintendo.Enabled == true)
				return new NintendoAccountCredential();

			if (_context.Config.ThirdParty.Apple.Enabled == true)
				return new AppleSignInCredential();

			if (_context.Config.ThirdParty.Google.Enabled == true)
				return new GoogleCredential();

			if (_context.Config.ThirdParty.Stadia.Enabled == true)
				return new StadiaCredential();

			// Reached only when every provider check fails, so callers must handle a null
			// credential.
			return null;
		}

		#endregion
	}
}
