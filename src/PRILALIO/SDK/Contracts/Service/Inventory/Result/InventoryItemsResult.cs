/*
 * Result exposing inventory items as a string-to-string dictionary rather than as InventoryItem
 * objects.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Inventory.Result
{
	[Preserve]
	public class InventoryItemsResult : Contracts.Result
	{
		[Preserve]
		public Dictionary<string, string> InventoryItems { get; set; }
	}
}
