/*
 * Pairs a mod with whether it is subscribed; SubscribeResult lists these.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModSubscribeStatus
    {
        public IMod Mod                                 { get; set; }
        public bool IsSubscribed                        { get; set; }
    }
}
