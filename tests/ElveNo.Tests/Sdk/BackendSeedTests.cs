/*
 * Starts a local backend server from a JSON data file that holds one seed account, then signs in
 * through the SDK context twice. The wrong password must fail, and the right one must succeed with
 * the account's ID from the server's state. The server is disposed by using, and the temporary
 * folder is removed afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Backend;
using PRILALIO.SDK;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using Xunit;

namespace ElveNo.Tests.Sdk
{
    /// <summary>
    /// The backend stand-in's data file: a seed account signs in with its password, not another.
    /// </summary>
    public class BackendSeedTests
    {
        [Fact]
        public async Task AccountSeededFromTheDataFileCanLogIn()
        {
            string root = Path.Combine(Path.GetTempPath(), "elveno-seed-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            string dataFile = Path.Combine(root, "seed.json");
            // The data file holds one account with an email and a password.
            File.WriteAllText(dataFile, "{\"seedAccounts\":[{\"email\":\"elf@example.test\",\"password\":\"tree-of-ages\"}]}");
            using (var backend = new BackendServer(BackendState.Load(dataFile)))
            {
                backend.Start(0);
                IContext context = await Context.Create(PRILALIO.SDK.Contracts.Enums.Platform.Linux, "elveno", new Config
                {
                    Environment = BackendEnvironment.Local,
                    BackendBaseUrl = backend.BaseUrl,
                    DiskIORoot = Path.Combine(root, "PRILALIO"),
                    GameVersion = "1.0.0"
                });

                // The wrong password is tried first, so the failure does not follow a session that
                // is already signed in.
                LoginResult wrong = await context.Account.Login(new EmailAndPasswordCredential("elf@example.test", "tree-of-days"));
                LoginResult login = await context.Account.Login(new EmailAndPasswordCredential("elf@example.test", "tree-of-ages"));

                Assert.False(wrong.Success);
                Assert.True(login.Success, login.Error?.Details);
                // The user ID the login returns must be the ID the server's state holds for that
                // email.
                Assert.Equal(backend.State.FindAccountByEmail("elf@example.test").Id, login.UserId);
                await context.Shutdown();
            }
            Directory.Delete(root, true);
        }
    }
}
