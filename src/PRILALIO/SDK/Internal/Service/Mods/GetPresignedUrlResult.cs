/*
 * Carries the outcome of a presigned URL request on top of the shared Result base: a mod
 * identifier, a file name, the URL itself and a ContentType enum value.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class GetPresignedUrlResult : Result
{
    [Preserve] public string ModGuid { get; internal set; }
    [Preserve] public string FileName { get; internal set; }
    [Preserve] public string PresignedUrl { get; internal set; }
    [Preserve] public ContentType ContentType { get; internal set; }
}
