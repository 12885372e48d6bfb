/*
 * Threshold pairing an integer limit with a list of rewards.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    public class Threshold
    {
        public int Limit { get; set; }
        public List<Reward> Rewards { get; set; }
    }
}
