/*
 * Returns the id of the active playset as an int alongside the base Result.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetActivePlaysetResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public int PlaysetId { get; set; }
    }
}
