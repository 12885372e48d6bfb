/*
 * Uses the SDK's mods service end to end against a local backend, through helpers that register a
 * WIP folder, publish it and create playsets. Accounts, the server, the disk root and the
 * second-machine credentials come from the SdkSession base. The update tests change the WIP folder
 * and publish new versions, then edit the server's repository files directly to force the patch
 * path or a reinstall. The tampering test also edits those files, to check that a bad hash or
 * signature stops the install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Backend;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using Xunit;

namespace ElveNo.Tests.Sdk
{
    /// <summary>
    /// The mods jobs through context.Mods, as the game uses them, against the backend stand-in:
    /// publish from a WIP folder, search, subscribe (download and install from the signed
    /// repository), playsets and load order, sync to a second machine, unsubscribe, updates.
    /// </summary>
    public class ModsTests : SdkSession
    {
        /// <summary>
        /// The nested data/units.xml path checks that subfolders are created both in the WIP folder
        /// and in the installed mod.
        /// </summary>
        private static readonly Dictionary<string, string> BannerFiles = new Dictionary<string, string>
        {
            ["readme.txt"] = "Silver banners for the elven host.",
            ["data/units.xml"] = "<units><unit id=\"banner_bearer\" /></units>"
        };

        [Fact]
        public async Task PublishedModIsFoundBySearch()
        {
            IContext context = await NewPlayer();
            int modId = await PublishMod(context, "Silver Banners", BannerFiles);

            // "silver" finds "Silver Banners", so matching ignores case; "golden" matches nothing
            // and still succeeds with an empty list.
            ModSearchResult found = await context.Mods.Search(new SearchData { searchQuery = "silver" });
            ModSearchResult none = await context.Mods.Search(new SearchData { searchQuery = "golden" });

            Assert.True(found.Success, found.Error?.Details);
            ModSearch mod = Assert.Single(found.Mods);
            Assert.Equal(modId, mod.Id);
            Assert.Equal("Silver Banners", mod.DisplayName);
            Assert.Equal(ModState.Published, mod.State);
            Assert.Empty(none.Mods);
        }

        [Fact]
        public async Task SubscribedModIsDownloadedAndInstalledWithItsFiles()
        {
            IContext context = await NewPlayer();
            int modId = await PublishMod(context, "Silver Banners", BannerFiles);
            int playsetId = await NewPlayset(context, "Campaign");

            SubscribeResult subscribed = await context.Mods.Subscribe(modId, playsetId);

            Assert.True(subscribed.Success, subscribed.Error?.Details);
            ModSubscribeStatus status = Assert.Single(subscribed.ModsSubscribedStatus);
            Assert.True(status.IsSubscribed);
            AssertInstalled(status.Mod.LocalData.FolderAbsolutePath, BannerFiles);
            // The server's subscriptions are kept per account ID, then per mod ID.
            Assert.True(Backend.State.Mods.Subscriptions[AccountId()].ContainsKey(modId));
        }

        [Fact]
        public async Task LoadOrderOfAPlaysetCanBeChanged()
        {
            IContext context = await NewPlayer();
            int first = await PublishMod(context, "Silver Banners", BannerFiles);
            int second = await PublishMod(context, "Oak Walls", new Dictionary<string, string> { ["walls.xml"] = "<walls />" });
            int playsetId = await NewPlayset(context, "Campaign");
            Assert.True((await context.Mods.Subscribe(first, playsetId)).Success);
            Assert.True((await context.Mods.Subscribe(second, playsetId)).Success);
            List<IPlaysetMod> before = (await context.Mods.ListModsInPlayset(playsetId)).Mods;

            // The new order puts the second mod at 0 and the first at 1, the reverse of the order
            // they were subscribed in.
            LoadOrderResult order = await context.Mods.SetLoadOrder(new List<ModLoadOrder>
            {
                new ModLoadOrder { Mod = new Mod { Id = second, Version = "1" }, LoadOrder = 0 },
                new ModLoadOrder { Mod = new Mod { Id = first, Version = "1" }, LoadOrder = 1 }
            }, playsetId);

            Assert.True(order.Success, order.Error?.Details);
            // Before the change, the playset lists its mods in the order they were subscribed.
            Assert.Equal(new[] { first, second }, before.Select(m => ((PlaysetSubscribedMod)m).Id));
            Assert.Equal(new[] { second, first }, (await context.Mods.ListModsInPlayset(playsetId)).Mods.Select(m => ((PlaysetSubscribedMod)m).Id));
        }

        [Fact]
        public async Task SyncCarriesAPlaysetAndItsModsToASecondMachine()
        {
            IContext home = await NewPlayer();
            int first = await PublishMod(home, "Silver Banners", BannerFiles);
            int second = await PublishMod(home, "Oak Walls", new Dictionary<string, string> { ["walls.xml"] = "<walls />" });
            int playsetId = await NewPlayset(home, "Campaign");
            Assert.True((await home.Mods.Subscribe(first, playsetId)).Success);
            Assert.True((await home.Mods.Subscribe(second, playsetId)).Success);
            Assert.True((await home.Mods.SetLoadOrder(new List<ModLoadOrder>
            {
                new ModLoadOrder { Mod = new Mod { Id = second, Version = "1" }, LoadOrder = 0 },
                new ModLoadOrder { Mod = new Mod { Id = first, Version = "1" }, LoadOrder = 1 }
            }, playsetId)).Success);
            // Sync pushes the playset, its subscriptions and the load order to the server.
            Result pushed = await home.Mods.Sync();
            Assert.True(pushed.Success, pushed.Error?.Details);

            // The second machine has its own disk root, so anything it shows must have come from
            // the server.
            IContext laptop = await SecondMachine();
            Result pulled = await laptop.Mods.Sync();

            Assert.True(pulled.Success, pulled.Error?.Details);
            Playset campaign = Assert.Single((await laptop.Mods.ListAllPlaysets()).AllPlaysets, p => p.Name == "Campaign");
            List<PlaysetSubscribedMod> mods = (await laptop.Mods.ListModsInPlayset(campaign.PlaysetId)).Mods.Cast<PlaysetSubscribedMod>().ToList();
            // The reversed load order set on the first machine carries over, so mods[1] is Silver
            // Banners.
            Assert.Equal(new[] { second, first }, mods.Select(m => m.Id));
            AssertInstalled(mods[1].LocalData.FolderAbsolutePath, BannerFiles);
            // Its files were installed under the second machine's root, not read from the first
            // machine's folder.
            Assert.StartsWith(Path.Combine(DiskRoot, "laptop"), mods[1].LocalData.FolderAbsolutePath);
        }

        [Fact]
        public async Task UnsubscribeRemovesTheModAndItsFiles()
        {
            IContext context = await NewPlayer();
            int modId = await PublishMod(context, "Silver Banners", BannerFiles);
            int playsetId = await NewPlayset(context, "Campaign");
            string folder = (await context.Mods.Subscribe(modId, playsetId)).ModsSubscribedStatus[0].Mod.LocalData.FolderAbsolutePath;
            Assert.True(Directory.Exists(folder));

            Result unsubscribed = await context.Mods.Unsubscribe(modId, playsetId);

            Assert.True(unsubscribed.Success, unsubscribed.Error?.Details);
            // Unsubscribing deletes the installed folder as well as the playset entry and the
            // server's subscription.
            Assert.False(Directory.Exists(folder));
            Assert.Empty((await context.Mods.ListModsInPlayset(playsetId)).Mods);
            Assert.False(Backend.State.Mods.Subscriptions[AccountId()].ContainsKey(modId));
        }

        [Fact]
        public async Task UnpublishedModIsNoLongerFound()
        {
            IContext context = await NewPlayer();
            int modId = await PublishMod(context, "Silver Banners", BannerFiles);

            Result unpublished = await context.Mods.Unpublish(modId);

            Assert.True(unpublished.Success, unpublished.Error?.Details);
            Assert.Empty((await context.Mods.Search(new SearchData { searchQuery = "silver" })).Mods);
            // GetDetails still finds the unpublished mod and reports its state as Removed.
            Assert.Equal(ModState.Removed, (await context.Mods.GetDetails(modId)).Mod.State);
        }

        [Fact]
        public async Task NewVersionReplacesTheInstalledFilesThroughItsPatch()
        {
            IContext context = await NewPlayer();
            RegisterResult wip = await RegisterWip(context, "Silver Banners", BannerFiles);
            PublishResult published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = wip.Guid, userModVersion = "1.0" });
            Assert.True(published.Success, published.Error?.Details);
            int playsetId = await NewPlayset(context, "Campaign");
            Assert.True((await context.Mods.Subscribe(published.ModId, playsetId)).Success);
            // Against version 1, the WIP folder loses readme.txt, changes units.xml and gains
            // colours.xml.
            File.Delete(Path.Combine(wip.Path, "readme.txt"));
            File.WriteAllText(Path.Combine(wip.Path, "data", "units.xml"), "<units><unit id=\"standard_bearer\" /></units>");
            File.WriteAllText(Path.Combine(wip.Path, "data", "colours.xml"), "<colours silver=\"c0c0c0\" />");
            PublishUpdateResult update = await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = wip.Guid, UserModVersion = "1.1", Changelog = "Standard bearers" });
            Assert.True(update.Success, update.Error?.Details);
            ModRepository repository = Backend.State.Mods.Repositories.Values.Single();
            // The server stores the patch from version 1 to version 2 under this key.
            Assert.Contains("2/patches/1/patch.zip", repository.Files.Keys);
            // Version 2's complete files are withheld: only the patch can bring the update.
            foreach (string complete in repository.Files.Keys.Where(k => k.StartsWith("2/files/", StringComparison.Ordinal)).ToList())
            {
                // ToList takes a copy of the keys first, so removing entries does not disturb the
                // enumeration.
                repository.Files.Remove(complete);
            }

            SubscribeResult upgraded = await context.Mods.Subscribe(published.ModId, playsetId);

            Assert.True(upgraded.Success, upgraded.Error?.Details);
            string folder = upgraded.ModsSubscribedStatus[0].Mod.LocalData.FolderAbsolutePath;
            AssertInstalled(folder, new Dictionary<string, string>
            {
                ["data/units.xml"] = "<units><unit id=\"standard_bearer\" /></units>",
                ["data/colours.xml"] = "<colours silver=\"c0c0c0\" />"
            });
            // The patch removed the file deleted from the WIP folder, not just updated the others.
            Assert.False(File.Exists(Path.Combine(folder, "readme.txt")));
            // The playset shows version "2", the server's number for the second version, not the
            // user version "1.1".
            Assert.Equal("2", ((PlaysetSubscribedMod)Assert.Single((await context.Mods.ListModsInPlayset(playsetId)).Mods)).Version);
        }

        [Fact]
        public async Task UpdateWithoutAPatchReinstallsAModWhoseFolderHoldsAnExtraFolder()
        {
            IContext context = await NewPlayer();
            RegisterResult wip = await RegisterWip(context, "Silver Banners", BannerFiles);
            PublishResult published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = wip.Guid, userModVersion = "1.0" });
            Assert.True(published.Success, published.Error?.Details);
            int playsetId = await NewPlayset(context, "Campaign");
            string folder = (await context.Mods.Subscribe(published.ModId, playsetId)).ModsSubscribedStatus[0].Mod.LocalData.FolderAbsolutePath;
            // An extra empty folder in the install must not stop the reinstall.
            Directory.CreateDirectory(Path.Combine(folder, "data", "extra"));
            // Two new versions: there is no patch from the installed one, so it is uninstalled
            foreach (string version in new[] { "1.1", "1.2" })
            {
                // Each pass publishes a new version, so version 1 becomes two versions behind.
                File.WriteAllText(Path.Combine(wip.Path, "data", "units.xml"), "<units><unit id=\"bearer_" + version + "\" /></units>");
                Assert.True((await context.Mods.PublishNewModVersion(new PublishUpdateData { WipGuid = wip.Guid, UserModVersion = version, Changelog = "Bearers" })).Success);
            }

            SubscribeResult upgraded = await context.Mods.Subscribe(published.ModId, playsetId);

            Assert.True(upgraded.Success, upgraded.Error?.Details);
            AssertInstalled(upgraded.ModsSubscribedStatus[0].Mod.LocalData.FolderAbsolutePath, new Dictionary<string, string> { ["data/units.xml"] = "<units><unit id=\"bearer_1.2\" /></units>" });
        }

        /// <summary>
        /// A served file altered after signing fails its manifest hash; a manifest rewritten to
        /// match it fails the signature. Either way nothing is installed or subscribed.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task AlteredRepositoryIsRefused(bool manifestRewritten)
        {
            IContext context = await NewPlayer();
            int modId = await PublishMod(context, "Silver Banners", BannerFiles);
            int playsetId = await NewPlayset(context, "Campaign");
            ModRepository repository = Backend.State.Mods.Repositories.Values.Single();
            // Version 1's served units.xml is swapped for other bytes after the repository was
            // signed.
            byte[] altered = Encoding.UTF8.GetBytes("<units><unit id=\"dragon\" /></units>");
            byte[] original = repository.Files["1/files/data/units.xml"];
            repository.Files["1/files/data/units.xml"] = altered;
            if (manifestRewritten)
            {
                // Manifest fields are tab-separated, so the length is replaced only where tabs
                // surround it, and the hash through Hex's lowercase SHA-256 spelling.
                string manifest = Encoding.UTF8.GetString(repository.Files["1/complete/manifest"])
                    .Replace(Hex(original), Hex(altered))
                    .Replace("\t" + original.Length + "\t", "\t" + altered.Length + "\t");
                repository.Files["1/complete/manifest"] = Encoding.UTF8.GetBytes(manifest);
            }

            SubscribeResult subscribed = await context.Mods.Subscribe(modId, playsetId);

            Assert.False(subscribed.Success);
            // The error names the signature when the manifest was rewritten, and the integrity
            // check when only the file changed.
            Assert.Contains(manifestRewritten ? "signature" : "integrity check", subscribed.Error?.Details);
            // No XML file anywhere under the disk root may hold the altered content, so nothing
            // was installed, not even partly.
            Assert.DoesNotContain(Directory.EnumerateFiles(DiskRoot, "*.xml", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("dragon"));
            Assert.Empty((await context.Mods.ListModsInPlayset(playsetId)).Mods);
            Assert.False(Backend.State.Mods.Subscriptions[AccountId()].ContainsKey(modId));
        }

        private async Task<RegisterResult> RegisterWip(IContext context, string displayName, Dictionary<string, string> files)
        {
            // RegisterWIP creates the WIP folder; the given files are then written into it,
            // creating subfolders as needed.
            RegisterResult wip = await context.Mods.RegisterWIP(displayName, "Made for the tests");
            Assert.True(wip.Success, wip.Error?.Details);
            foreach (KeyValuePair<string, string> file in files)
            {
                string path = Path.Combine(wip.Path, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }

            return wip;
        }

        private async Task<int> PublishMod(IContext context, string displayName, Dictionary<string, string> files)
        {
            RegisterResult wip = await RegisterWip(context, displayName, files);
            // Every mod these tests publish starts at user version "1.0".
            PublishResult published = await context.Mods.PublishWIP(new PublishWipData { wipGuid = wip.Guid, userModVersion = "1.0" });
            Assert.True(published.Success, published.Error?.Details);
            return published.ModId;
        }

        private static async Task<int> NewPlayset(IContext context, string name)
        {
            CreatePlaysetResult playset = await context.Mods.CreatePlayset(name);
            Assert.True(playset.Success, playset.Error?.Details);
            return playset.PlaysetId;
        }

        /// <summary>
        /// The same player on another machine: its own disk root, logged in with the account.
        /// </summary>
        private async Task<IContext> SecondMachine()
        {
            // The context uses the same namespace and server, but a "laptop" folder under the disk
            // root.
            IContext context = await Context.Create(PRILALIO.SDK.Contracts.Enums.Platform.Linux, Namespace, new Config
            {
                Environment = BackendEnvironment.Local,
                BackendBaseUrl = Backend.BaseUrl,
                DiskIORoot = Path.Combine(DiskRoot, "laptop"),
                GameVersion = "1.0.0"
            });
            LoginResult login = await context.Account.Login(new EmailAndPasswordCredential(Email, Password));
            Assert.True(login.Success, login.Error?.Details);
            return context;
        }

        private string AccountId()
        {
            // The account is looked up by the session's email in the server's state.
            return Backend.State.FindAccountByEmail(Email).Id;
        }

        private static void AssertInstalled(string folder, Dictionary<string, string> files)
        {
            // Only the listed files are compared; extra files in the folder go unnoticed, so
            // removals are checked separately.
            foreach (KeyValuePair<string, string> file in files)
            {
                Assert.Equal(file.Value, File.ReadAllText(Path.Combine(folder, file.Key)));
            }
        }

        private static string Hex(byte[] data)
        {
            // Lowercase hex of the SHA-256 hash, which must match how the manifest spells hashes
            // for the Replace to find them.
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data)).ToLowerInvariant();
        }
    }
}
