/*
 * Inventory item identified by an integer id and a name.
 */
namespace PRILALIO.SDK.Contracts.Service.Inventory.Models
{
    public class InventoryItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
