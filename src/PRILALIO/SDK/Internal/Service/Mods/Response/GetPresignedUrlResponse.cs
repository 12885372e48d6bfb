/*
 * Response body with a mod name, file name, presigned URL and content type, all as strings.
 * GetPresignedUrlResult holds the content type as a ContentType enum instead.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class GetPresignedUrlResponse : HTTPBodyBase
{
    [Preserve] public string modName { get; internal set; }
    [Preserve] public string fileName { get; internal set; }
    [Preserve] public string presignedUrl { get; internal set; }
    [Preserve] public string contentType { get; internal set; }
}
