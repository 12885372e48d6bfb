/*
 * Returns two UserProfile records, one under Social and one under Game, each null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Profile.Models;

namespace PRILALIO.SDK.Contracts.Service.Profile.Result
{
    [Preserve]
    public class GetProfileResult : Contracts.Result
    {
        [Preserve]
        public UserProfile Social { get; set; }
        [Preserve]
        public UserProfile Game { get; set; }
    }
}
