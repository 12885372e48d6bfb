/*
 * Profile contract: create a game display name or a social display name, and read the profile.
 */
using PRILALIO.SDK.Contracts.Service.Profile.Result;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Profile
{
    public interface IProfileService
    {
        Task<Contracts.Result> CreateGameDisplayName(string displayName);

        Task<Contracts.Result> CreateSocialDisplayName(string displayName);

        Task<GetProfileResult> Get();
    }
}
