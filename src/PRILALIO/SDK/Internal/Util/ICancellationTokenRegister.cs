/*
 * Hands out cancellation tokens grouped by registration type. It can remove a single token and
 * cancel every token of one type or of all types.
 */
using System.Threading;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util;


public interface ICancellationTokenRegister
{
    CancellationToken GetToken(CancellationTokenRegistrationType type, FlowData? flowData = null);
    void RemoveToken(CancellationToken token);
    void CancelAllTokensOfType(CancellationTokenRegistrationType type, FlowData? flowData = null);
    void CancelAllTokens(FlowData? flowData = null);
}
