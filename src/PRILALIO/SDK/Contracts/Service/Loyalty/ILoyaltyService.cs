/*
 * Loyalty contract: read point balances, optionally filtered by point type; read status,
 * optionally by event and type; and register an event of a given type.
 */
using PRILALIO.SDK.Contracts.Service.Loyalty.Result;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Loyalty
{
    public interface ILoyaltyService
    {
        Task<UserPointsResult> GetPoints(string pointType = null);
        Task<LoyaltyStatusResult> GetStatus(string @event = null, string type = null);
        Task<Contracts.Result> RegisterEvent(string @event, string type);
    }
}
