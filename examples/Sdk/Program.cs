// An example of the platform SDK's services the game does not call, run against the backend stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace SdkExample
{
    /// <summary>
    /// Every call below awaits the one before it, so later steps can use values from earlier
    /// results, such as the published mod ID, the playset ID and the work-in-progress folder.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Logs in with the backend's seed account (after a wrong password) and calls one operation
        /// of each service, printing what comes back. The backend's address comes from
        /// PRILALIO_BACKEND_URL, as the game's does; the SDK's files go to a new temporary folder.
        /// </summary>
        public static async Task Main()
        {
            // The folder gets a unique name after the given prefix, so each run starts from an
            // empty disk root; the same root is used again below for the cloud save file.
            string root = Directory.CreateTempSubdirectory("sdk-example-").FullName;
            // The context must exist before any service call, since every call below goes through
            // it, and Shutdown at the end closes it.
            IContext context = await Context.Create(Platform.Linux, "elveno", new Config
            {
                Environment = BackendEnvironment.Local,
                DiskIORoot = root,
                GameVersion = "1.0.0"
            });

            // The wrong attempt comes first so that the error branch of Said is printed before the
            // real login; its result is not used again.
            var wrong = await context.Account.Login(new EmailAndPasswordCredential("elf@example.test", "tree-of-days"));
            Console.WriteLine("login, wrong password: " + Said(wrong, ""));
            // Said's success text is built before Said looks at the result, so "user " plus UserId
            // is formed even when this login fails; the same holds for every success text below,
            // and that is why the list reads use ?. and ?? guards.
            var login = await context.Account.Login(new EmailAndPasswordCredential("elf@example.test", "tree-of-ages"));
            Console.WriteLine("login: " + Said(login, "user " + login.UserId));

            var set = await context.DataStorage.KeyValue.Set("difficulty", "immortal");
            Console.WriteLine("key-value set difficulty=immortal: " + Said(set, "ok"));

            // The save is written under a cloudsaves folder of the disk root given to the SDK,
            // while the upload below names the file only as example.sav, with saves/example.sav as
            // its remote path.
            Directory.CreateDirectory(Path.Combine(root, "cloudsaves"));
            File.WriteAllText(Path.Combine(root, "cloudsaves", "example.sav"), "turn 12");
            var upload = await context.DataStorage.CloudSave.Upload("example.sav", "saves/example.sav");
            Console.WriteLine("cloud save upload: " + Said(upload, "etag " + upload.Etag));

            var achievement = await context.Achievements.Register("first_city", new ProgressModel { Value = 1 });
            Console.WriteLine("achievement first_city: " + Said(achievement, "registered"));

            var eula = await context.Legal.GetEula();
            Console.WriteLine("legal EULA: " + Said(eula, eula.Document?.Title + ": " + eula.Document?.Text));

            var loyalty = await context.Loyalty.RegisterEvent("game_won", "victory");
            Console.WriteLine("loyalty event game_won/victory: " + Said(loyalty, "registered"));

            var inventory = await context.Inventory.GetInventoryItems();
            Console.WriteLine("inventory: " + Said(inventory, string.Join(", ", inventory.InventoryItems?.Select(i => i.Key + "=" + i.Value) ?? new string[0])));

            var wip = await context.Mods.RegisterWIP("Silver Banners", "Silver banners for the elven host");
            // The readme is written into the folder that RegisterWIP returned before PublishWIP
            // runs, so the published mod carries a file.
            File.WriteAllText(Path.Combine(wip.Path, "readme.txt"), "Silver banners for the elven host.");
            // The work in progress is named by the Guid from RegisterWIP, and the published ModId
            // is reused by the subscribe and load order calls below.
            var published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = wip.Guid, userModVersion = "1.0" });
            Console.WriteLine("mod published: " + Said(published, "mod " + published.ModId));

            // The query matches the name given to the mod published above.
            var found = await context.Mods.Search(new SearchData { searchQuery = "silver" });
            Console.WriteLine("mod search 'silver': " + Said(found, string.Join(", ", found.Mods?.Select(m => m.DisplayName + " (mod " + m.Id + ")") ?? new string[0])));

            var playset = await context.Mods.CreatePlayset("Campaign");
            Console.WriteLine("playset created: " + Said(playset, "playset " + playset.PlaysetId));

            var subscribed = await context.Mods.Subscribe(published.ModId, playset.PlaysetId);
            // Only the first subscribed status is read; with no status the folder stays null and
            // an empty file list is printed.
            string folder = subscribed.ModsSubscribedStatus?.FirstOrDefault()?.Mod.LocalData.FolderAbsolutePath;
            Console.WriteLine("mod subscribed: " + Said(subscribed, "installed " + string.Join(", ", folder == null ? new string[0] : Directory.GetFiles(folder).Select(Path.GetFileName))));

            // The list holds only the published mod, at load order 0, for the playset created
            // above.
            var order = await context.Mods.SetLoadOrder(new List<ModLoadOrder> { new ModLoadOrder { Mod = new Mod { Id = published.ModId, Version = "1" }, LoadOrder = 0 } }, playset.PlaysetId);
            Console.WriteLine("load order: " + Said(order, string.Join(", ", order.OrderList.Select(o => o.LoadOrder + ": mod " + o.Mod.Id))));

            await context.Shutdown();
        }

        /// <summary>
        /// What came back: the given text on success, else the SDK's error.
        /// </summary>
        private static string Said(Result result, string success)
        {
            // Each ?. turns a missing Error into empty text, so a failure without an error object
            // prints "error /: ".
            return result.Success ? success : "error " + result.Error?.Category + "/" + result.Error?.SubCategory + ": " + result.Error?.Details;
        }
    }
}
