/*
 * Pairs a mod with its load position, starting as an empty Mod at -1.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModLoadOrder
    {
        public IMod Mod { get; set; }
        public int LoadOrder { get; set; }

        public ModLoadOrder()
        {
            Mod = new Mod();
            LoadOrder = -1;
        }
    }
}
