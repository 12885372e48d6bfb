/*
 * Reasons that IModsService.Report accepts when flagging a mod.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ReportReason
    {
        Copyright,
        Nudity,
        Violence,
        Harassment,
        Spam,
        Hate,
        DoesNotWork,
        Other
    }
}
