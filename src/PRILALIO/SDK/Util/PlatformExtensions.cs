/*
 * Converts between platform representations: Unity's RuntimePlatform to the SDK Platform enum,
 * Platform to its lowercase string, Platform to a ModPlatform, and ModPlatform to its display
 * string. The steps chain: for example, WindowsEditor becomes Platform.Windows, which gives
 * "windows" from GetPlatform and ModPlatform.Windows from GetModsPlatform, which in turn gives
 * "Windows". Values a switch does not list fall back to a catch-all: an empty string, NotInRange,
 * or ModPlatform.Any.
 */
namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts.Enums;
    using PRILALIO.SDK.Contracts.Service.Mods.Enums;
    using System.Collections.Generic;
    using UnityEngine;

    public static class PlatformExtensions
    {
        /// <summary>
        /// Get the platform as a user-readable string
        /// </summary>
        /// <param name="plat">The platform to parse</param>
        /// <returns>The name of the platform as an accepted URI format, or string.Empty if unknown</returns>
        internal static string GetPlatform(this Contracts.Enums.Platform plat)
        {
            // Platform values without a case, NotInRange among them, give string.Empty, so a
            // runtime platform that mapped to NotInRange ends up as an empty string here.
            switch (plat)
            {
                case Contracts.Enums.Platform.Windows:
                    return "windows";
                case Contracts.Enums.Platform.Linux:
                    return "linux";
                case Contracts.Enums.Platform.MacOS:
                    return "osx";
                case Contracts.Enums.Platform.iPhoneOS_Handheld:
                    return "ios_handheld";
                case Contracts.Enums.Platform.iPhoneOS_Tablet:
                    return "ios_tablet";
                case Contracts.Enums.Platform.Android_Handheld:
                    return "android_handheld";
                case Contracts.Enums.Platform.Android_Tablet:
                    return "android_tablet";
                case Contracts.Enums.Platform.Others_Handheld:
                    return "others_handheld";
                case Contracts.Enums.Platform.Others_Tablet:
                    return "others_tablet";
                case Contracts.Enums.Platform.Playstation4:
                    return "ps4";
                case Contracts.Enums.Platform.Playstation5:
                    return "ps5";
                case Contracts.Enums.Platform.XboxOne:
                    return "xbox_one";
                case Contracts.Enums.Platform.XboxSeriesXS:
                    return "xbox_series_xs";
                case Contracts.Enums.Platform.Switch:
                    return "switch";
                case Contracts.Enums.Platform.Streaming:
                    return "streaming";
                default:
                    return string.Empty;
            }
        }

        public static Contracts.Enums.Platform RuntimePlatformToPrilalioPlatform(this RuntimePlatform platform)
        {
            // Editor and player runtimes of the same operating system map to the same Platform, so
            // code running in the editor is treated like the matching player build.
            switch (platform)
            {
                case RuntimePlatform.Switch:
                        return Contracts.Enums.Platform.Switch;

                // Both the older XboxOne runtime and the GameCore XboxOne runtime map to XboxOne.
                case RuntimePlatform.XboxOne:
                case RuntimePlatform.GameCoreXboxOne:
                        return Contracts.Enums.Platform.XboxOne;

                case RuntimePlatform.GameCoreXboxSeries:
                        return Contracts.Enums.Platform.XboxSeriesXS;
                
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                         return Contracts.Enums.Platform.Windows;
                
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                         return Contracts.Enums.Platform.MacOS;
                       
                // iPhone and Android runtimes map to the handheld variants; the tablet values are
                // never produced here.
                case RuntimePlatform.IPhonePlayer:
                        return Contracts.Enums.Platform.iPhoneOS_Handheld;
 
                case RuntimePlatform.PS4:
                        return Contracts.Enums.Platform.Playstation4;
 
                case RuntimePlatform.PS5:
                        return Contracts.Enums.Platform.Playstation5;
                    
                case RuntimePlatform.Android:
                        return Contracts.Enums.Platform.Android_Handheld;
                case RuntimePlatform.LinuxEditor:
                case RuntimePlatform.LinuxPlayer:
                        return Contracts.Enums.Platform.Linux;

                // Stadia is the only runtime mapped to Streaming.
                case RuntimePlatform.Stadia:
                        return Contracts.Enums.Platform.Streaming;

                // Any other runtime, such as WebGLPlayer, gives NotInRange.
                default:
                    return Contracts.Enums.Platform.NotInRange;
            }
        }

        internal static bool IsValidModsConsolePlatform(this Contracts.Enums.Platform platform)
        {
            // Only XboxOne, XboxSeriesXS and Playstation5 pass; Playstation4 and Switch return
            // false.
            return platform == Contracts.Enums.Platform.XboxOne || platform == Contracts.Enums.Platform.XboxSeriesXS || platform == Contracts.Enums.Platform.Playstation5;
        }

        internal static ModPlatform GetModsPlatform(this Contracts.Enums.Platform platform)
        {
            // Platforms with a ModPlatform counterpart map one to one. All others, for example
            // Android_Handheld, Playstation4 or Switch, map to ModPlatform.Any.
            switch (platform)
            {
                case Contracts.Enums.Platform.Windows:
                    return ModPlatform.Windows;
                case Contracts.Enums.Platform.Linux:
                    return ModPlatform.Linux;
                case Contracts.Enums.Platform.MacOS:
                    return ModPlatform.Osx;
                case Contracts.Enums.Platform.XboxOne:
                    return ModPlatform.XboxOne;
                case Contracts.Enums.Platform.XboxSeriesXS:
                    return ModPlatform.XboxSeriesXS;
                case Contracts.Enums.Platform.Playstation5:
                    return ModPlatform.Playstation5;
                default:
                    return ModPlatform.Any;
            }
        }

        internal static string ToModsPlatformString(this ModPlatform plat)
        {
            // Values missing from the table fall back to the enum name from ToString.
            if (modsPlatformStrings.ContainsKey(plat))
            {
                return modsPlatformStrings[plat];
            }
            else
            {
                return plat.ToString();
            }
        }

        /// <summary>
        /// Display names differ from enum names in case and underscores: Osx becomes "OSX" and
        /// Playstation5 becomes "Playstation_5". The table covers the seven values GetModsPlatform
        /// can return.
        /// </summary>
        private static Dictionary<ModPlatform, string> modsPlatformStrings = new Dictionary<ModPlatform, string>
        {
            { ModPlatform.Any, "Any" },
            { ModPlatform.Windows, "Windows" },
            { ModPlatform.Linux, "Linux" },
            { ModPlatform.Osx, "OSX" },
            { ModPlatform.Playstation5, "Playstation_5" },
            { ModPlatform.XboxOne, "Xbox_one" },
            { ModPlatform.XboxSeriesXS, "Xbox_series_xs" }
        };
    }
}
