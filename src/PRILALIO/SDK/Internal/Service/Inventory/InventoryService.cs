/*
 * Fetches the player's items grouped by namespace and flattens them into one map from item key to
 * value. When the context has a namespace that the reply contains, only that group is used;
 * otherwise every group is merged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Inventory.Result;
using PRILALIO.SDK.Internal.Service.Inventory.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.Inventory
{
	/// <summary>
	/// The items the player owns. The backend groups them by game namespace; this game's group
	/// is returned, or every group merged when the reply has none for it.
	/// </summary>
	[Preserve]
	internal class InventoryService : InternalService, IInventoryService
	{
		[Preserve]
		public InventoryService(Context context) : base("Inventory", context)
		{
		}

		public async Task<InventoryItemsResult> GetInventoryItems()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<InventoryItemsResult>("get the inventory");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Inventory)
				.SetPath("items")
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<GetInventoryItemsResponse> parser = CreateResponseParser<GetInventoryItemsResponse>(response, fd);
			InventoryItemsResult result = parser.GetResultObject<InventoryItemsResult>();
			if (!result.Success)
			{
				return result;
			}

			Dictionary<string, Dictionary<string, string>> groups =
				parser.GetResponse().items ?? new Dictionary<string, Dictionary<string, string>>();
			result.InventoryItems = new Dictionary<string, string>();
			// A null namespace, or one absent from the reply, falls through to the merge, so the
			// result can hold items from every group.
			if (_context.Namespace != null && groups.TryGetValue(_context.Namespace, out Dictionary<string, string> own))
			{
				// A group that is present but null yields an empty result instead of falling back
				// to the merge.
				foreach (KeyValuePair<string, string> item in own ?? new Dictionary<string, string>())
				{
					result.InventoryItems[item.Key] = item.Value;
				}
			}
			else
			{
				// Later groups overwrite equal keys: with groups {"x":"1"} and {"x":"2"} the
				// result holds whichever value is enumerated last, and Dictionary enumeration
				// order is not guaranteed.
				foreach (Dictionary<string, string> group in groups.Values)
				{
					foreach (KeyValuePair<string, string> item in group ?? new Dictionary<string, string>())
					{
						result.InventoryItems[item.Key] = item.Value;
					}
				}
			}

			return result;
		}
	}
}
