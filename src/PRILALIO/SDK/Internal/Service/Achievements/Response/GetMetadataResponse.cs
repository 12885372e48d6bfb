/*
 * Response body that maps string keys to achievement metadata whose fields parallel those of
 * CachedMetadata.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class GetMetadataResponse : HTTPBodyBase
    {
        [Preserve]
        public Dictionary<string, MetadataResponse> achievements { get; set; }
    }
}
