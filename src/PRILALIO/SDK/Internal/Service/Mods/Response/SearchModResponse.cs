/*
 * One mod in search results. It combines catalog details such as name, author, versions, tags and
 * rating with install and enable fields such as installed, enabled and installedCount, plus
 * dependants and third-party links. It is the element type of SearchResponse.mods.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class SearchModResponse
{
    [Preserve] public string modId { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public string os { get; internal set; }
    [Preserve] public string arch { get; internal set; }
    [Preserve] public string game { get; internal set; }
    [Preserve] public string displayName { get; internal set; }
    [Preserve] public string shortDescription { get; internal set; }
    [Preserve] public string displayImagePath { get; internal set; }
    [Preserve] public string repositoryPath { get; internal set; }
    [Preserve] public string author { get; internal set; }
    [Preserve] public string requiredVersion { get; internal set; }
    [Preserve] public string modVersion { get; internal set; }
    [Preserve] public string[] tags { get; internal set; }
    [Preserve] public int rating { get; internal set; }
    [Preserve] public int ratingsTotal { get; internal set; }
    /// <summary>
    /// Maps strings to strings; no fixed keys are defined here.
    /// </summary>
    [Preserve] public Dictionary<string, string> metadata { get; internal set; }
    /// <summary>
    /// The installed value is a string here but a bool in DependencyResponse and
    /// SearchDependantModResponse.
    /// </summary>
    [Preserve] public string installed { get; internal set; }
    [Preserve] public string preferredVersion { get; internal set; }
    [Preserve] public bool enabled { get; internal set; }
    /// <summary>
    /// Each entry is a SearchDependantModResponse; the array is null until set.
    /// </summary>
    [Preserve] public SearchDependantModResponse[] dependants { get; internal set; }
    [Preserve] public string state { get; internal set; }
    [Preserve] public int installedCount { get; internal set; }
    [Preserve] public string userModVersion { get; internal set; }
    [Preserve] public ThirdPartyLinksResponse[] thirdPartyLinks { get; internal set; }
}
