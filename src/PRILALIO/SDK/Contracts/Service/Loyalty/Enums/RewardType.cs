/*
 * Kinds of loyalty reward: points, SKUs or items.
 */
namespace PRILALIO.SDK.Contracts.Service.Loyalty.Enums
{
    public enum RewardType
    {
        Point,
        SKU,
        Item
    }
}
