/*
 * Achievements contract: List reads the achievements, and Register reports progress either for a
 * single id or for several at once as a dictionary mapping ids to ProgressModel values.
 */
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Achievements.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Achievements
{
    public interface IAchievementsService
    {
        Task<ListResult> List();
        Task<Contracts.Result> Register(string id, ProgressModel progress);
        Task<Contracts.Result> Register(Dictionary<string, ProgressModel> achievements);
    }
}
