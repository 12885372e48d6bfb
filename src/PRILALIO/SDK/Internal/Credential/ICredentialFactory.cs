/*
 * Declares a single factory call that returns the credential for the enabled third-party sign-in.
 * Callers receive it only as the general ICredential, not as a platform-specific type.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Cache;
using static PRILALIO.SDK.Contracts.Service.ThirdParty.Enums.Provider;
using static PRILALIO.SDK.Internal.Logging.Logger;

namespace PRILALIO.SDK.Internal.Credential
{
    internal interface ICredentialFactory
    {
        ICredential GetEnabledThirdPartyCredential(); 
    }
}
