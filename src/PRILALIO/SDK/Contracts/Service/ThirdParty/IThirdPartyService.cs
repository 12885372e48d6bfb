using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Result;
using PRILALIO.SDK.Contracts.Enums;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.ThirdParty
{
    // SERVICE
    public interface IThirdPartyService
    {
        /// <summary>
        /// Console account linking for the Nintendo Switch is exposed as its own sub-service rather
        /// than as another Link overload here.
        /// </summary>
        INintendoSwitchService NintendoSwitch { get; }

        /// <summary>
        /// Obtain all third-party account links for the user specified by the provided credential
        /// </summary>
        /// <returns><see cref="GetAccountLinksResult"/> which encapsulates the result and details of getting all third-party links</returns>
        Task<GetAccountLinksResult> GetAccountLinks();

        /// <summary>
        /// Same as the parameterless overload, but for the user identified by the given credential
        /// rather than the current one.
        /// </summary>
        Task<GetAccountLinksResult> GetAccountLinks(ICredential credential);

        /// <summary>
        /// Each Link overload attaches one store or console account to the current user; the
        /// returned Result carries success or failure.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> Link(AppleSignInCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Link(GoogleCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Link(StadiaCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Link(NintendoAccountCredential credential);

        /// <summary>
        /// PSN and Xbox Live are linked through their own credential types, matching the Provider
        /// values of the same names.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> Link(PsnCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Link(XboxLiveCredential credential);

        /// <summary>
        /// Sets whether or not a User has taken an action (Link/Do Not Link) on a Third Party Account Link Pop up
        /// </summary>
        Task SetAutoLoginPromptState(AutoLoginPromptState autoLoginPromptState);

        /// <summary>
        /// Each Unlink overload removes the link for the provider that the credential type implies.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> Unlink(AppleSignInCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Unlink(GoogleCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Unlink(StadiaCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Unlink(NintendoAccountCredential credential);

        /// <summary>
        /// Unlinks by provider alone, for when no fresh credential for that provider is at hand.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> Unlink(Provider provider);

        Task<PRILALIO.SDK.Contracts.Result> Unlink(PsnCredential credential);

        Task<PRILALIO.SDK.Contracts.Result> Unlink(XboxLiveCredential credential);
    }
}
