/*
 * Returns one rating as an int, which reads 0 if never set.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetUserRatingResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public int Rating { get; set; }
    }
}
