/*
 * String constants naming the supported user id types. Compare against the values, not the member
 * names, since some values differ from their constant's name.
 */
namespace PRILALIO.SDK.Contracts.Util
{
    /// <summary>
    /// All currently supported types for users.
    /// </summary>
    public class UserIdTypes
    {
        public const string Apple = "apple";
        public const string Epic = "epic";
        public const string Gog = "gog";
        public const string Google = "google";
        public const string Nintendo = "nintendo";
        public const string Paradox = "paradox";
        public const string Playstation = "playstation";
        public const string Steam = "steam";
        public const string Xbox = "xbox_xsts";
        public const string SdkGenerated = "sdk_generated_id";
    }
}
