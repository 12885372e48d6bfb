/*
 * Holds game-wide capability flags, one boolean per feature such as publishing, activation order,
 * activation sets, dependencies or loose mod files; GetGameDataResult carries it in its Actions
 * property, and every flag is false unless set.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class GameActions
    {
        public bool Install                 { get; set; }
        public bool Enable                  { get; set; }
        public bool Rate                    { get; set; }
        public bool Publish                 { get; set; }
        public bool Download                { get; set; }
        public bool Report                  { get; set; }
        public bool SelectVersion           { get; set; }
        public bool SetActivationOrder      { get; set; }
        public bool ActivationSets          { get; set; }
        public bool View                    { get; set; }
        public bool ModDependencies         { get; set; }
        public bool MultipleForumThreads    { get; set; }
        public bool LooseModFilesSupport { get; set; }
    }
}
