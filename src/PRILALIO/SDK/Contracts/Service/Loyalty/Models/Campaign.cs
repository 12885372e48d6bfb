/*
 * Loyalty campaign with a name, optional start and end times, a description and a list of rules.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Loyalty.Enums;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    public class Campaign
    {
        public string Name { get; set; }
        public System.DateTime? Start { get; set; }
        public System.DateTime? End { get; set; }
        public string Description { get; set; }
        public List<Rule> Rules { get; set; }
    }
}
