/*
 * Declares how mods join and leave playsets. Several mods can be subscribed to one playset at
 * once, and a single mod can be unsubscribed, enabled or disabled there. A mod can be addressed
 * either by its numeric id or by its name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
internal interface IModsSubscriptionService
{
    Task<SubscribeResult> Subscribe(IEnumerable<IMod> mods, int playsetId, FlowData? flowData = null);
    Task<Result> Unsubscribe(int modId, int playsetId, FlowData? flowData = null);
    /// <summary>
    /// This overload takes no playset id, so the implementation decides which playset is affected.
    /// </summary>
    Task<Result> Unsubscribe(int modId, FlowData? flowData = null);
    Task<Result> Unsubscribe(string modName, int playsetId, FlowData? flowData = null);
    Task<Result> Unsubscribe(string modName, FlowData? flowData = null);
    Task<Result> Enable(int modId, int playsetId, FlowData? flowData = null);
    Task<Result> Enable(string modName, int playsetId, FlowData? flowData = null);
    Task<Result> Disable(int modId, int playsetId, FlowData? flowData = null);
    Task<Result> Disable(string modName, int playsetId, FlowData? flowData = null);
}
