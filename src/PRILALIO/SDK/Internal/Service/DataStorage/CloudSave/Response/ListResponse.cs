/*
 * Carries an array of EntryResponse items as list, extending HTTPBodyBase with no logic.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class ListResponse : HTTPBodyBase
    {
        [Preserve] 
        public EntryResponse[] list { get; set; }
    }
}
