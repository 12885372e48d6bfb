using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using System;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Account
{
    /// <summary>
    /// Account lifecycle: creation, login and logout, details and password reset.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// Shorter overload without the optional tracking and address fields.
        /// </summary>
        Task<Result.CreateResult> Create(EmailAndPasswordCredential emailAndPassword, Language language, Country country, DateTime dateOfBirth);

        /// <summary>
        /// Every optional string defaults to null, and marketing permission defaults to false.
        /// </summary>
        Task<Result.CreateResult> Create(
            EmailAndPasswordCredential emailAndPassword,
            Language language,
            Country country,
            DateTime dateOfBirth,
            string source = null,
            string referer = null,
            string sourceService = null,
            string campaign = null,
            string medium = null,
            string channel = null,
            string firstName = null,
            string lastName = null,
            string addressLine1 = null,
            string addressLine2 = null,
            string city = null,
            string state = null,
            string zipCode = null,
            string emailTemplate = null,
            string landingUrl = null,
            string refererAccount = null,
            bool marketingPermission = false);

        /// <summary>
        /// All parameters are optional; the nullable value types allow language, country and date
        /// of birth to be left out.
        /// </summary>
        Task<Contracts.Result> UpdateDetails(
            Language? language = null,
            Country? country = null,
            DateTime? dateOfBirth = null,
            string firstName = null,
            string lastName = null,
            string addressLine1 = null,
            string addressLine2 = null,
            string city = null,
            string state = null,
            string zipCode = null);

        /// <summary>
        /// Fetches the details that UpdateDetails can change.
        /// </summary>
        Task<Result.GetDetailsResult> GetDetails();

        /// <summary>
        /// Checks whether an account exists for the given credential.
        /// </summary>
        Task<ExistsResult> Exists(ICredential credential);

        /// <summary>
        /// Logs in with the given credential.
        /// </summary>
        Task<LoginResult> Login(ICredential credential);

        /// <summary>
        /// This method cleans up all session data. You may need to upload any pending player data before invoking to prevent data loss.
        ///
        /// Please note that logging out does not invalidate the token. The accessToken will remain valid for an hour after the user has logged out.
        /// </summary>
        Task<Contracts.Result> Logout();

        /// <summary>
        /// Initiates the 'forgot password' process.
        /// </summary>
        /// <param name="email">The email address to request a password reset for</param>
        /// <returns>An asynchronous task which will contain `Result.True` if the service received a request successfully, and `Result.False` otherwise</returns>
        Task<Contracts.Result> ResetPassword(string email);

        /// <remarks>
        /// This function is deprecated and will be removed in the future
        /// </remarks>
        Task<StartupResult> Startup();
    }
}
