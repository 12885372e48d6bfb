/*
 * Turns a nullable Ecosystem into the lowercase string used to name it, such as "ps" for
 * Playstation.
 */
namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts.Enums;

    public static class EcosystemExtensions
    {
        /// <summary>
        /// Returns the ecosystem as an URI string
        /// </summary>
        /// <param name="ecosystem">The ecosystem to parse</param>
        /// <returns>The URI string of the provided ecosystem, or "unidentified_platform" if unknown</returns>
        internal static string ToEcosystemString(this Ecosystem? ecosystem)
        {
            // A null value matches no case, so it falls through to "unidentified_platform", just
            // like Unidentified or any value not listed.
            switch (ecosystem)
            {
                case Ecosystem.Android:
                    return "android";
                case Ecosystem.Epic:
                    return "epic";
                case Ecosystem.Gog:
                    return "gog";
                case Ecosystem.Ios:
                    return "ios";
                case Ecosystem.Mac_AppStore:
                    return "mac_app_store";
                case Ecosystem.Nintendo:
                    return "nintendo";
                case Ecosystem.Paradox:
                    return "paradox";
                case Ecosystem.Playstation:
                    // Some strings differ from the enum names, as with "microsoft" for
                    // Microsoft_Store and "mac_app_store" for Mac_AppStore.
                    return "ps";
                case Ecosystem.Steam:
                    return "steam";
                case Ecosystem.Tencent:
                    return "tencent";
                case Ecosystem.Microsoft_Store:
                    return "microsoft";
                case Ecosystem.Xbox:
                    return "xbox";
                case Ecosystem.Unidentified:
                default:
                    return "unidentified_platform";
            }
        }
    }
}
