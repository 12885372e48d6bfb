/*
 * Full detail record for one mod, grouping descriptive text, version strings, tags, screenshots,
 * requirements, changelog, ratings, metadata, action flags and the activation sets it is installed
 * in. It nests ScreenshotResponse, RequirementResponse, ChangeResponse, ActionsResponse,
 * PlaysetResponse and ThirdPartyLinksResponse, and callers reach it through
 * DetailsFilterResponse.modDetail. Its collections have no initializers, so each stays null until
 * set.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ModDetailsResponse
{
    /// <summary>
    /// The mod id is a string here, while DependencyResponse and ModInPlaysetResponse hold it as an
    /// int.
    /// </summary>
    [Preserve] public string modId { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public string game { get; internal set; }
    [Preserve] public string os { get; internal set; }
    [Preserve] public string arch { get; internal set; }
    [Preserve] public string displayName { get; internal set; }
    [Preserve] public string shortDescription { get; internal set; }
    [Preserve] public string longDescription { get; internal set; }
    [Preserve] public string displayImagePath { get; internal set; }
    [Preserve] public string repositoryPath { get; internal set; }
    [Preserve] public string author { get; internal set; }
    [Preserve] public string requiredVersion { get; internal set; }
    [Preserve] public string modVersion { get; internal set; }
    [Preserve] public string userModVersion { get; internal set; }
    [Preserve] public List<string> tags { get; internal set; }
    [Preserve] public List<ScreenshotResponse> screenshots { get; internal set; }
    [Preserve] public string background { get; internal set; }
    [Preserve] public List<RequirementResponse> requirements { get; internal set; }
    [Preserve] public List<ChangeResponse> changelog { get; internal set; }
    /// <summary>
    /// The rating and ratingsTotal values are separate integers; no average is worked out here.
    /// </summary>
    [Preserve] public int rating { get; internal set; }
    [Preserve] public int ratingsTotal { get; internal set; }
    [Preserve] public Dictionary<string, string> metadata { get; internal set; }
    [Preserve] public string state { get; internal set; }
    [Preserve] public ActionsResponse actions { get; internal set; }
    [Preserve] public List<PlaysetResponse> installedActivationSets { get; internal set; }
    [Preserve] public string forumLink { get; internal set; }
    [Preserve] public string[] forumLinks { get; internal set; }
    [Preserve] public int subscriptions { get; internal set; }
    [Preserve] public ThirdPartyLinksResponse[] thirdPartyLinks { get; internal set; }
}
