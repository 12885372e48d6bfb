/*
 * Login result extended with a logged-in flag and an auto-login prompt state; a new instance
 * starts not logged in with PromptNotShown.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	[Preserve]
	public class StartupResult : LoginResult
	{
		[Preserve]
		public bool IsLoggedIn { get; set; }

		[Preserve]
		public AutoLoginPromptState AutoLoginPromptState { get; set; }

		[Preserve]
		public StartupResult() : base()
		{
			IsLoggedIn = false;
			AutoLoginPromptState = AutoLoginPromptState.PromptNotShown;
		}

		[Preserve]
		public StartupResult(LoginResult login, AutoLoginPromptState autoLoginPromptState = AutoLoginPromptState.PromptNotShown) : base(login)
		{
			// IsLoggedIn mirrors login.Success, so a failed login copied here reports not logged
			// in.
			IsLoggedIn = login.Success;
			AutoLoginPromptState = autoLoginPromptState;
		}
	}
}
