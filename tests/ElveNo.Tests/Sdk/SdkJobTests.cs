/*
 * Each test drives one SDK service end to end through an IContext built by the SdkSession base.
 * That base gives every test its own backend server and disk root, because xUnit creates a new
 * class instance per test. Most tests start from NewPlayer, a context whose new account is already
 * logged in. The legal, achievement, loyalty and inventory tests write their data into
 * Backend.State before that, so the context's calls find it. Assertions check both the SDK result
 * and Backend.State, so they cover what the server stored as well as what the SDK returned.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Backend;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Contracts.Service.Achievements.Result;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using PRILALIO.SDK.Contracts.Service.Profile.Result;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry.Result;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Result;
using Xunit;

namespace ElveNo.Tests.Sdk
{
    /// <summary>
    /// One test per SDK job, each through the IContext the game gets from Context.Create.
    /// </summary>
    public class SdkJobTests : SdkSession
    {
        [Fact]
        public async Task AccountIsCreatedLoggedOutAndLoggedInAgain()
        {
            // NewPlayer leaves the account logged in, so logging out first means the Login below
            // has to authenticate from the email and password alone.
            IContext context = await NewPlayer();
            Assert.True((await context.Account.Logout()).Success);

            LoginResult login = await context.Account.Login(new EmailAndPasswordCredential(Email, Password));

            Assert.True(login.Success, login.Error?.Details);
            // The reported user id is checked against the id the backend stored for the email, not
            // against anything the SDK returned earlier.
            Assert.Equal(Backend.State.FindAccountByEmail(Email).Id, login.UserId);
            // Details are updated with the language as the IETF tag sign-up sends
            Assert.True((await context.Account.UpdateDetails(PRILALIO.SDK.Contracts.Enums.Language.zh_Hant)).Success);
            // The enum member zh_Hant is expected under the "language" key as "zh-Hant", with its
            // underscore turned into a hyphen.
            Assert.Equal("zh-Hant", Backend.State.FindAccountByEmail(Email).Details["language"]);
        }

        [Fact]
        public async Task DisplayNamesAreReadBackFromTheProfile()
        {
            IContext context = await NewPlayer();
            // The social and game names differ, so the asserts below would catch the two being
            // swapped or merged.
            Assert.True((await context.Profile.CreateSocialDisplayName("Elwing")).Success);
            Assert.True((await context.Profile.CreateGameDisplayName("Elwing of Doriath")).Success);

            GetProfileResult profile = await context.Profile.Get();

            Assert.True(profile.Success, profile.Error?.Details);
            Assert.Equal("Elwing", profile.Social.DisplayName);
            Assert.Equal("Elwing of Doriath", profile.Game.DisplayName);
        }

        [Fact]
        public async Task CloudSaveDownloadsWhatWasUploaded()
        {
            IContext context = await NewPlayer();
            // The payload is 100000 bytes with varying values: (byte)(i * 7) wraps modulo 256, so
            // i = 37 gives 259, stored as 3.
            byte[] save = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            // Upload reads "slot1.sav" and Download writes "restored.sav" as bare names, and the
            // test looks for both under DiskRoot/cloudsaves, so the save must be written there
            // first.
            string cloudFolder = Path.Combine(DiskRoot, "cloudsaves");
            Directory.CreateDirectory(cloudFolder);
            File.WriteAllBytes(Path.Combine(cloudFolder, "slot1.sav"), save);

            // The first argument is the local file name and the second is the remote path.
            // Download below asks for that same remote path.
            UploadResult upload = await context.DataStorage.CloudSave.Upload("slot1.sav", "saves/slot1.sav");
            Assert.True(upload.Success, upload.Error?.Details);
            DownloadResult download = await context.DataStorage.CloudSave.Download("saves/slot1.sav", "restored.sav");

            Assert.True(download.Success, download.Error?.Details);
            // Equal etags tie the download to the version this upload stored.
            Assert.Equal(upload.Etag, download.Etag);
            // The whole restored file is compared byte for byte with the original 100000 bytes.
            Assert.Equal(save, File.ReadAllBytes(Path.Combine(cloudFolder, "restored.sav")));
        }

        [Fact]
        public async Task KeyValueReturnsWhatWasSet()
        {
            IContext context = await NewPlayer();
            Assert.True((await context.DataStorage.KeyValue.Set("difficulty", "immortal")).Success);

            GetResult entry = await context.DataStorage.KeyValue.Get("difficulty");

            Assert.True(entry.Success, entry.Error?.Details);
            Assert.Equal("immortal", entry.Entry.Value);
        }

        [Fact]
        public async Task TelemetryEventsReachTheBackendUnderThePseudonym()
        {
            // With telemetry enabled, no account is created, yet the events below are expected to
            // carry a user id.
            IContext context = await NewContext(telemetry: true);

            SendResult sent = await context.Telemetry.Send(new JsonEvent
            {
                Name = "turn_ended",
                Payload = new Dictionary<string, object> { { "turn", 12 } }
            });

            Assert.True(sent.Success, sent.Error?.Details);
            List<TelemetryRecord> events = Backend.State.TelemetryEvents;
            // The test sends only "turn_ended". The "start" event ahead of it is expected to come
            // from creating the context with telemetry on.
            Assert.Equal(new[] { "start", "turn_ended" }, events.Select(e => e.EventName));
            // The payload dictionary is expected to arrive as compact JSON, with no spaces:
            // {"turn":12}.
            Assert.Equal("{\"turn\":12}", events[1].Payload);
            Assert.False(string.IsNullOrEmpty(events[1].UserId));
            // Both events must carry the same non-empty id, so one pseudonym covers the whole
            // session.
            Assert.Equal(events[0].UserId, events[1].UserId);
        }

        [Fact]
        public async Task AchievementProgressIsListedWithItsMetadata()
        {
            // The progress range is 0 to 1, so registering Value 1 below is expected to reach the
            // maximum and count as achieved.
            Backend.State.Achievements["first_city"] = new AchievementInfo { Name = "First City", ProgressMin = 0, ProgressMax = 1 };
            IContext context = await NewPlayer();

            Result registered = await context.Achievements.Register("first_city", new ProgressModel { Value = 1 });
            ListResult list = await context.Achievements.List();

            Assert.True(registered.Success, registered.Error?.Details);
            Assert.True(list.Success, list.Error?.Details);
            Assert.Equal("First City", list.Achievements["first_city"].Metadata.Name);
            Assert.True(list.Achievements["first_city"].Progress.IsAchieved);
            Assert.Equal(1, list.Achievements["first_city"].Progress.Value);
        }

        [Fact]
        public async Task LegalDocumentShownAtLoginIsNoLongerUnviewedOnceMarked()
        {
            // The document is a required EULA in "en", matching the Language.en the account is
            // created with below.
            Backend.State.LegalDocuments.Add(new LegalDocument { Title = "Terms of Play", Type = DocumentType.Eula, Language = "en", Text = "Be kind.", Required = true });
            // A bare context is used instead of NewPlayer because the test needs the CreateResult
            // and the legal documents it returns.
            IContext context = await NewContext();
            CreateResult created = await context.Account.Create(new EmailAndPasswordCredential(Email, Password),
                PRILALIO.SDK.Contracts.Enums.Language.en, PRILALIO.SDK.Contracts.Enums.Country.SE, new System.DateTime(1990, 3, 7));
            // Assert.Single fails unless exactly one document came back, and returns it for
            // MarkAsViewed.
            Document terms = Assert.Single(created.LegalDocuments);

            Result marked = await context.Legal.MarkAsViewed(terms);
            ListUnviewedResult unviewed = await context.Legal.ListUnviewed();

            Assert.True(marked.Success, marked.Error?.Details);
            Assert.True(unviewed.Success, unviewed.Error?.Details);
            Assert.Empty(unviewed.Documents);
        }

        [Fact]
        public async Task LoyaltyEventEarnsTheRulesPoints()
        {
            // The campaign's single rule matches event "game_won" with type "victory" and awards
            // 50 points of type "crowns".
            Backend.State.LoyaltyCampaigns.Add(new LoyaltyCampaign
            {
                Name = "Launch",
                Rules = { new LoyaltyRule { Event = "game_won", Type = "victory", PointType = "crowns", Points = 50 } }
            });
            IContext context = await NewPlayer();

            Result registered = await context.Loyalty.RegisterEvent("game_won", "victory");
            var points = await context.Loyalty.GetPoints();

            Assert.True(registered.Success, registered.Error?.Details);
            Assert.True(points.Success, points.Error?.Details);
            // Points are keyed by point type, so the 50 from the one matching event show up under
            // "crowns".
            Assert.Equal(50, points.Points["crowns"]);
        }

        [Fact]
        public async Task InventoryListsThePlayersItemsForThisGame()
        {
            // Both grants belong to the same email. Only the one in this game's Namespace
            // ("elveno") is expected, and the "othergame" grant must be filtered out.
            Backend.State.InventoryGrants.Add(new InventoryGrant { Email = Email, Namespace = Namespace, ItemId = "elven_banner", Value = "1" });
            Backend.State.InventoryGrants.Add(new InventoryGrant { Email = Email, Namespace = "othergame", ItemId = "spaceship", Value = "1" });
            IContext context = await NewPlayer();

            var inventory = await context.Inventory.GetInventoryItems();

            Assert.True(inventory.Success, inventory.Error?.Details);
            Assert.Equal(new Dictionary<string, string> { { "elven_banner", "1" } }, inventory.InventoryItems);
        }

        [Fact]
        public async Task LinkedThirdPartyAccountSignsIn()
        {
            IContext context = await NewPlayer();
            // Link attaches the Google credential to the account that is logged in now. The token
            // string is passed through as it stands.
            Assert.True((await context.ThirdParty.Link(new GoogleCredential("google-id-token"))).Success);
            await context.Account.Logout();

            // After logout, the same Google credential must resolve to the account created by
            // email, as the id check below shows.
            LoginResult login = await context.Account.Login(new GoogleCredential("google-id-token"));
            GetAccountLinksResult links = await context.ThirdParty.GetAccountLinks();

            Assert.True(login.Success, login.Error?.Details);
            Assert.Equal(Backend.State.FindAccountByEmail(Email).Id, login.UserId);
            // Exactly one link is expected, and its provider must be Google.
            Assert.Equal(Provider.Google, Assert.Single(links.AccountLinks).Provider);
        }
    }
}
