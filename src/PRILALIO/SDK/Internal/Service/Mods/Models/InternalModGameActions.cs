/*
 * Holds one flag per mod action, each property marked Preserve like the class so code stripping
 * keeps setters reached only through reflection; any flag the data leaves unset stays false, so
 * that action counts as not allowed.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// The mod actions a game allows, as the backend sends them; mirrors the public GameActions.
/// </summary>
[Preserve]
public class InternalModGameActions
{
    /// <summary>
    /// Renaming a property changes the name that name-based deserialisation matches against.
    /// </summary>
    [Preserve] public bool install { get; set; }
    [Preserve] public bool enable { get; set; }
    [Preserve] public bool rate { get; set; }
    [Preserve] public bool publish { get; set; }
    [Preserve] public bool download { get; set; }
    [Preserve] public bool report { get; set; }
    [Preserve] public bool selectVersion { get; set; }
    [Preserve] public bool setActivationOrder { get; set; }
    [Preserve] public bool activationSets { get; set; }
    [Preserve] public bool view { get; set; }
    [Preserve] public bool modDependencies { get; set; }
    [Preserve] public bool multipleForumThreads { get; set; }
    [Preserve] public bool looseModFilesSupport { get; set; }
}
