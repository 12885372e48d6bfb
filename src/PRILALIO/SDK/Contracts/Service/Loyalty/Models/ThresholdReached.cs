/*
 * Groups thresholds under one point type, given as a string.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Models
{
    public class ThresholdReached
    {
        public string PointType { get; set; }
        public List<Threshold> Thresholds { get; set; }
    }
}
