/*
 * Returns game-wide data: name, extension, the tags keyed by string, and capability flags in
 * GameActions. The constructor starts Tags as an empty dictionary, while Actions stays null until
 * assigned.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetGameDataResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public string Name { get; set; }
        [Preserve]
        public string Extension { get; set; }
        [Preserve]
        public Dictionary<string,ITag> Tags { get; set; }
        [Preserve]
        public GameActions Actions { get; set; }

        [Preserve]
        public GetGameDataResult()
        {
            Tags = new Dictionary<string, ITag>();
        }
    }
}
