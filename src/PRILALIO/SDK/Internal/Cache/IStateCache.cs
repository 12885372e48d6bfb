/*
 * Single entry point to the state cache, pairing a command object for writes with a getter for
 * reads for each of the session, player and machine data.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IStateCache
    {
        ISessionCommand Session { get; }
        IPlayerCommand Player { get; }
        IMachineCommand Machine { get; }
        Task<ISessionData> GetSessionData();
        Task<IPlayerData> GetPlayerData();
        Task<IMachineData> GetMachineData();
    }
}
