/*
 * Holds the uri string of a cloud-save download reply, on top of HTTPBodyBase.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class DownloadResponse : HTTPBodyBase
    {
        [Preserve]
        public string uri { get; set; }
    }
}
