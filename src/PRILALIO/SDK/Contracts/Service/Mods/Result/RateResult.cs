/*
 * Returns an average rating as a whole int.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RateResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public int AverageRating { get; set; }
    }
}
