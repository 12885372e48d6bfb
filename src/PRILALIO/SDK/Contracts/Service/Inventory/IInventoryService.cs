/*
 * Inventory contract whose one asynchronous call returns the inventory items result.
 */
using PRILALIO.SDK.Contracts.Service.Inventory.Result;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.Inventory
{
    public interface IInventoryService
    {
        Task<InventoryItemsResult> GetInventoryItems();
    }
}
