/*
 * Holds per-mod action flags as plain booleans, one per action such as edit, install, rate, upload
 * or reorder. Nothing here links the flags or checks them against each other.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ActionsResponse
{
    /// <summary>
    /// Each flag is false by default, so a flag that is never set reads as false.
    /// </summary>
    [Preserve] public bool canEdit { get; internal set; }
    [Preserve] public bool canInstall { get; internal set; }
    [Preserve] public bool canEnable { get; internal set; }
    [Preserve] public bool canRate { get; internal set; }
    [Preserve] public bool canUpload { get; internal set; }
    [Preserve] public bool canDownload { get; internal set; }
    [Preserve] public bool canViewDisabled { get; internal set; }
    [Preserve] public bool canSelectVersion { get; internal set; }
    [Preserve] public bool canReorder { get; internal set; }
    [Preserve] public bool activationSets { get; internal set; }
}
