/*
 * Returns a mod's dependencies, each a ModDependencyResult: the ModDependency fields plus size,
 * load order, subscription flag and state. The constructor starts the list empty, so a result that
 * was never filled holds an empty list rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModDependenciesResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ModDependencyResult> Dependencies { get; set; }
        [Preserve]
        public ModDependenciesResult()
        {
            Dependencies = new List<ModDependencyResult>();
        }
    }
    public class ModDependencyResult : ModDependency
    {
        public ulong Size { get; set; }
        public int LoadOrder { get; set; }
        public bool IsSubscribed { get; set; }
        public Enums.ModState State { get; set; }
    }
}
