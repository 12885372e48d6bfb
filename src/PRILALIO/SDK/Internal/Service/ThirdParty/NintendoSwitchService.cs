/*
 * Implements the Switch third-party service where the platform does not support it. The
 * constructor registers the name "ThirdParty.Nintendo" with the base class. ResolveNetworkIssues
 * does no work and returns a failed result carrying a third-party exception error.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using PRILALIO.SDK.Internal.Service;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.ThirdParty
{
    internal class NintendoSwitchService : InternalService, INintendoSwitchService
    {
        public NintendoSwitchService(Context context)
            : base("ThirdParty.Nintendo", context)
        {
            
        }

        #region INintendoSwitchService

        public Result ResolveNetworkIssues()
        {
            // Not supported on platform
            return new Result {
                Error = new Error(Contracts.Enums.Errors.InternalError.ThirdPartyException,
                    "Operation unsupported on platform"),
                Success = false
            };
        }

        #endregion INintendoSwitchService
    }
}
