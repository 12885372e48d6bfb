/*
 * Extends Mod with the fuller detail view: repository path, screenshots, background, dependencies,
 * changelog, forum links, allowed actions, subscription count and third-party profiles.
 * GetDetailsResult and ListSubscribedResult both carry this type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModDetails : Mod
    {
        public string                       RepositoryPath                  { get; set; }
        public List<Screenshot>             Screenshots                     { get; set; }
        public string                       Background                      { get; set; }
        public List<ModDependency>          Dependencies                    { get; set; }
        public List<Change>                 Changelog                       { get; set; }
        /// <summary>
        /// A plain array, unlike the List properties around it.
        /// </summary>
        public string[]                     ForumLinks                      { get; set; }
        public ActionsAllowed               Actions                         { get; set; }
        public int                          SubscriptionsTotal              { get; set; }
        public List<ThirdPartyProfile>      ThirdPartyProfiles              { get; set; }
    }
}
