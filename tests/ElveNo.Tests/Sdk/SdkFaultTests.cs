/*
 * Checks how the SDK fails through IContext: a wrong password, a storage call with no session and
 * a missing cloud file each return an unsuccessful result with a specific error category. A fresh
 * context whose Startup renews the earlier session can read data the first context stored.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;
using Xunit;

namespace ElveNo.Tests.Sdk
{
    /// <summary>
    /// The rules the SDK jobs rest on: who may sign in, what needs a session, how a session
    /// survives a restart.
    /// </summary>
    public class SdkFaultTests : SdkSession
    {
        [Fact]
        public async Task WrongPasswordIsRejected()
        {
            // The account for Email must exist first, so the failure below comes from the password
            // and not from an unknown address; the context it returns is not needed.
            await NewPlayer();
            IContext context = await NewContext();

            LoginResult login = await context.Account.Login(new EmailAndPasswordCredential(Email, "wrong-password"));

            Assert.False(login.Success);
            Assert.Equal(BaseCategory.NotAuthorized, login.Error.Category);
            Assert.Equal(NotAuthorized.InvalidAuthentication, login.Error.SubCategory);
        }

        [Fact]
        public async Task CallWithoutSessionAnswersNotLoggedIn()
        {
            IContext context = await NewContext();

            // No Login or Startup has run on this new context, so the expected answer is
            // NotLoggedIn rather than a missing key.
            GetResult entry = await context.DataStorage.KeyValue.Get("difficulty");

            Assert.False(entry.Success);
            Assert.Equal(InvalidState.NotLoggedIn, entry.Error.SubCategory);
        }

        [Fact]
        public async Task DownloadOfMissingCloudFileIsNotFound()
        {
            IContext context = await NewPlayer();

            DownloadResult download = await context.DataStorage.CloudSave.Download("saves/none.sav", "none.sav");

            Assert.False(download.Success);
            Assert.Equal(BaseCategory.NotFound, download.Error.Category);
        }

        [Fact]
        public async Task RestartedGameRenewsTheSessionFromTheCachedRefreshToken()
        {
            IContext first = await NewPlayer();
            await first.DataStorage.KeyValue.Set("difficulty", "immortal");

            // The second context gets no credentials, so the Get below returns the value only if
            // Startup restored the first context's login; otherwise it fails as in
            // CallWithoutSessionAnswersNotLoggedIn.
            IContext restarted = await NewContext();
            StartupResult startup = await restarted.Account.Startup();
            GetResult entry = await restarted.DataStorage.KeyValue.Get("difficulty");

            Assert.True(startup.Success, startup.Error?.Details);
            Assert.True(startup.IsLoggedIn);
            Assert.Equal("immortal", entry.Entry?.Value);
        }
    }
}
