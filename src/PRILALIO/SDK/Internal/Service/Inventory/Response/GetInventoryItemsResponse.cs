using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Inventory.Response
{
    /// <summary>
    /// Class that represents a response from the Inventory Agent when calling GET /inventory/items.
    /// </summary>
    [Preserve]
    internal class GetInventoryItemsResponse : HTTPBodyBase
    {
        /// <summary>
        /// Items.
        /// </summary>
        [Preserve]
        public Dictionary<string, Dictionary<string, string>> items { get; set; }
    }
}
