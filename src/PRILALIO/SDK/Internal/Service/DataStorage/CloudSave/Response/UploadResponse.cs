/*
 * Same shape as DownloadResponse, a uri string on HTTPBodyBase, but declared public, not internal.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    public class UploadResponse : HTTPBodyBase
    {
        [Preserve]
        public string uri { get; set; }
    }
}
