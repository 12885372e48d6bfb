/*
 * Converts between the Provider enum and provider name strings in both directions. Enum to string
 * returns a fixed name per provider and an empty string for any other value. String to enum
 * lowercases the input and looks it up in a shared table, returning Unknown on null or no match.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class ProviderExtensions
    {
        internal static string GetProvider(this Provider provider)
        {
            switch (provider)
            {
                case Provider.PSN:
                    return "PSN";
                case Provider.XboxLive:
                    return "XBoxLive";
                case Provider.Google:
                    return "Google";
                case Provider.AppleSignIn:
                    return "AppleSignIn";
                case Provider.NintendoAccount:
                    return "Nintendo";
                case Provider.Stadia:
                    return "Stadia";
                default:
                    return string.Empty;
            }
        }

        internal static Provider GetProvider(this string provider)
        {
            if (provider == null)
                return Provider.Unknown;

            // For example, "Apple" lowercases to "apple" and yields AppleSignIn, while "abc"
            // yields Unknown.
            return providers.ContainsKey(provider.ToLower()) ? providers[provider.ToLower()] : Provider.Unknown;
        }

        internal static Dictionary<string, Provider> providers = new Dictionary<string, Provider>
        {
            {"psn", Provider.PSN},
            {"xbox", Provider.XboxLive},
            {"nintendo", Provider.NintendoAccount},
            {"apple", Provider.AppleSignIn},
            {"google", Provider.Google},
            {"stadia", Provider.Stadia},
        };
    }
}
