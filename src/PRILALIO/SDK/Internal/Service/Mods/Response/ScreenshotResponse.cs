/*
 * One screenshot of a mod as two strings: the full image and its thumbnail.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ScreenshotResponse
{
    [Preserve] public string image { get; internal set; }
    [Preserve] public string thumbnail { get; internal set; }
}
