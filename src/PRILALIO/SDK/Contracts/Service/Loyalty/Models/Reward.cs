/*
 * Reward entry pairing a RewardType with an integer received amount.
 */
using PRILALIO.SDK.Contracts.Service.Loyalty.Enums;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    public class Reward
    {
        public RewardType Type { get; set; }
        public int Received { get; set; }
    }
}
