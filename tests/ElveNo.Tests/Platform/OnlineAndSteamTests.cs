/*
 * Tests networked play over the loopback address and the Steam layer. NewPeer puts an
 * ANetworkManager on a new GameObject, and Host links a host on a free port to one client before
 * returning. The network tests check ready counts, map-load and event messages, host-driven phases
 * that wait for each player's machine, and removal of peers that leave or drop. The Steam tests
 * start an ASteamManager with cAppID and check that achievements and cloud saves made in one run
 * are read back after StartRun begins the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Platform
{
    public class OnlineAndSteamTests : PlatformWorld
    {
        private static ANetworkManager NewPeer(string name)
        {
            return new GameObject(name).AddComponent<ANetworkManager>();
        }

        private static ANetworkManager Host(out ANetworkManager client)
        {
            ANetworkManager host = NewPeer("Host");
            // Port 0 lets the host bind any free port; the chosen port is then read back from
            // host.Port to build the client's address.
            host.Port = 0;
            host.SetupHost();
            client = NewPeer("Client");
            client.SetupClient("127.0.0.1:" + host.Port);
            Assert.True(client.IsClient);
            // An out parameter cannot be captured by a lambda, so client is copied to c first.
            ANetworkManager c = client;
            // The join counts as complete only when the host holds one connection and the client's
            // connection has a display name other than the bare address.
            RunUntil(() => host.Connections.Count == 1 && c.Connections[0].DisplayName != "127.0.0.1");
            return host;
        }

        [Fact]
        public void HostAndClientSyncReadyMapLoadAndEventsOver127001()
        {
            StartRun("net");
            ANetworkManager host = Host(out ANetworkManager client);
            ANetworkConnection seen = host.Connections[0];

            client.SetReadyForNextPhase();
            RunUntil(() => seen.ReadyForPhaseAdvance);
            // Only the client is ready, so the host reports 1 ready of 2 alive players, with a
            // countdown still running.
            host.GetReadyPlayerInfo(out int ready, out int alive, out float timeLeft);
            Assert.Equal(1, ready);
            Assert.Equal(2, alive);
            Assert.True(timeLeft > 0f);

            client.ClientGameMapLoadComplete();
            RunUntil(() => seen.MapLoadComplete);

            host.SendHostEventMessage(NetworkEventType.NET_BeginBufferSync);
            RunUntil(() => client.ReceivedEvents.Contains(NetworkEventType.NET_BeginBufferSync));
        }

        [Fact]
        public void HostRunsThePhasesAndEachPlayersTurnWaitsForItsMachine()
        {
            StartRun("net");
            ANetworkManager host = ANetworkManager.Instance;
            host.Port = 0;
            host.SetupHost();
            LaunchGame(APlayerType.PT_Human, APlayerType.PT_Human);
            Assert.True(host.LocalMapLoadComplete);

            // The second machine, joined after the map went out (it shares this process' game)
            ANetworkManager client = NewPeer("Client");
            // Instance is pointed at the host again once the client peer exists, so the shared
            // game keeps using the host.
            ANetworkManager.Instance = host;
            List<string> phases = new List<string>();
            // Collects the text of every phase notification the client receives, so each turn
            // below can count and read new ones.
            client.MessageReceived += (conn, msg) =>
            {
                if (msg.MessageType == NetworkMessageType.NTM_GamePhaseNotification)
                {
                    phases.Add(msg.TextPayload);
                }
            };
            client.SetupClient("127.0.0.1:" + host.Port);
            RunUntil(() => host.Connections.Count == 1);
            AGame game = AGame.Instance;
            GamePhase stuck = game.CurrentPhase;
            // No phase moves on until the client has the map
            HeadlessEngine.RunFrames(10);
            Assert.Empty(phases);
            client.ClientGameMapLoadComplete();

            for (int turnOf = 1; turnOf <= 2; turnOf++)
            {
                int who = turnOf;
                // The limit is 15000; on timeout the message shows the phase, player, frame count
                // against NextPhaseTargetFrame, and every notification heard.
                RunUntil(() => game.CurrentPhase == GamePhase.cPhasePlayerAction && game.GetCurrentPlayerNum() == who, 15000,
                    () => game.CurrentPhase + " p" + game.GetCurrentPlayerNum() + " f" + game.FrameCount + "/" + game.NextPhaseTargetFrame + " heard " + string.Join(";", phases));
                // Ten more frames must leave the same player in the action phase, so the turn only
                // moves on after a ready call.
                HeadlessEngine.RunFrames(10);
                Assert.Equal(GamePhase.cPhasePlayerAction, game.CurrentPhase);
                Assert.Equal(who, game.GetCurrentPlayerNum());
                // The count before the ready call marks where this turn's first new notification
                // will be.
                int heard = phases.Count;
                (who == 1 ? host : client).SetReadyForNextPhase();
                RunUntil(() => phases.Count > heard && game.CurrentPhase != GamePhase.cPhasePlayerAction);
                // The first new notification starts with the post-action phase as an integer, a
                // comma and the player number; for player 2 that is the value of cPhasePostAction
                // followed by ",2".
                Assert.StartsWith(((int)GamePhase.cPhasePostAction).ToString() + "," + who, phases[heard]);
            }
        }

        [Fact]
        public void ClientThatLeavesOrDropsIsRemovedAndAClientWithoutHostGoesOffline()
        {
            StartRun("net");
            ANetworkManager host = Host(out ANetworkManager client);
            client.Disconnect();
            // The leaving client is offline at once, while its removal from the host is waited on
            // below.
            Assert.False(client.IsOnlineGame());
            RunUntil(() => host.Connections.Count == 0);
            Assert.True(host.IsHost);

            // A client whose socket just dies
            ANetworkManager second = NewPeer("Second");
            second.SetupClient("127.0.0.1:" + host.Port);
            RunUntil(() => host.Connections.Count == 1);
            // Closing the socket directly, without Disconnect, checks that the host also removes a
            // connection that just drops.
            second.Connections[0].Client.Close();
            RunUntil(() => host.Connections.Count == 0);
            host.GetReadyPlayerInfo(out int ready, out int alive, out float timeLeft);
            // With the client gone only the host counts as alive.
            Assert.Equal(1, alive);

            // The host goes: the client is no longer online
            ANetworkManager third = NewPeer("Third");
            third.SetupClient("127.0.0.1:" + host.Port);
            RunUntil(() => host.Connections.Count == 1);
            host.Disconnect();
            // The client notices the host leaving only through frames, so this is waited on.
            RunUntil(() => !third.IsOnlineGame());

            // Nothing listens: the join fails and stays offline
            ANetworkManager lone = NewPeer("Lone");
            lone.SetupClient("127.0.0.1:" + host.Port);
            // Checked straight after SetupClient with no frames run: the failed join never goes
            // online.
            Assert.False(lone.IsOnlineGame());
        }

        private const uint cAppID = 480;

        private static ASteamManager StartSteam()
        {
            GameObject obj = new GameObject("Steam");
            // Unity defers Awake on an inactive object, so SteamAppID is set before the component
            // starts; one frame follows so it can finish starting.
            obj.SetActive(false);
            ASteamManager steam = obj.AddComponent<ASteamManager>();
            steam.SteamAppID = cAppID;
            obj.SetActive(true);
            HeadlessEngine.RunFrame();
            return steam;
        }

        [Fact]
        public void ReachingAnAgeGrantsItsAchievementKeptAcrossRuns()
        {
            StartRun("anna");
            // The Steam stand-in's achievement list, written from the game's achievement info
            string appFolder = Path.Combine(Application.persistentDataPath, "SteamStandIn", cAppID.ToString());
            Directory.CreateDirectory(appFolder);
            List<string> ids = new List<string>();
            // Each ID must have achievement info; its SteamID is written one per line, so only
            // these three achievements exist for this run.
            foreach (string id in new[] { "ACH_AGE_2", "ACH_ALL_AGES", "ACH_MAINLINE" })
            {
                Assert.NotNull(AAchievementManager.Instance.GetInfo(id));
                ids.Add(AAchievementManager.Instance.GetInfo(id).SteamID);
            }
            File.WriteAllLines(Path.Combine(appFolder, "achievements.txt"), ids);
            StartSteam();
            LaunchGame(APlayerType.PT_Human, APlayerType.PT_AI);
            APlayer human = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_Human);
            Assert.False(ASteamManager.Instance.GetAchievementComplete("ACH_AGE_2"));

            // Researching this tech grants ACH_AGE_2 at once, without any frames, and leaves
            // ACH_MAINLINE ungranted.
            human.SetResearched("TECHAGE2-BASE");
            Assert.True(ASteamManager.Instance.GetAchievementComplete("ACH_AGE_2"));
            Assert.False(ASteamManager.Instance.GetAchievementComplete("ACH_MAINLINE"));

            // Next run
            StartRun("anna");
            // A new run and a new Steam manager still report the achievement, so it comes from
            // stored state and not from memory.
            StartSteam();
            Assert.True(ASteamManager.Instance.GetAchievementComplete("ACH_AGE_2"));
        }

        [Fact]
        public void WinningGrantsTheVictoryAchievementKeptAcrossRuns()
        {
            // The start writes the Steam stand-in's achievement list and starts Steam
            StartRun("vic");
            LaunchGame(APlayerType.PT_Human, APlayerType.PT_AI);
            Assert.False(ASteamManager.Instance.GetAchievementComplete("ACH_FAST_WIN"));

            APlayer ai = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_AI);
            ai.Entities.Clear(); // its units and homeland are gone: the human wins
            // The city cache is reset after the entities are cleared, so DetermineElimination sees
            // a player with nothing left.
            ai.ResetCityCache();
            ai.DetermineElimination();
            // Elimination ends the game as a conquest win, whose type is the win prefix followed
            // by the conquest type.
            Assert.Equal(AGame.cGameOverWinPrefix + AGame.cGameOverTypeConquest, AGame.Instance.GameOverType);
            Assert.True(ASteamManager.Instance.GetAchievementComplete("ACH_FAST_WIN"));

            // Next run: a new Steam manager reads it back
            ASteamManager first = ASteamManager.Instance;
            StartRun("vic");
            // NotSame shows the new run built a new manager, so the achievement below is read back
            // from storage.
            Assert.NotSame(first, ASteamManager.Instance);
            Assert.True(ASteamManager.Instance.GetAchievementComplete("ACH_FAST_WIN"));
        }

        [Fact]
        public void SteamCloudSaveGoesToTheCloudFolderAndLoadsBackOnlyWhenAllowed()
        {
            StartRun("anna");
            StartSteam();
            // AllowSteamCloudSaves is static and outlives this test, so finally always turns it
            // off again.
            try
            {
                ASteamManager.AllowSteamCloudSaves = false;
                // With cloud saves disallowed no file name is given.
                Assert.Equal("", ASaveGameHelper.GetNewSaveGameFilename(ASaveDirectoryType.SDT_SteamCloudSingleplayer, 5));

                ASteamManager.AllowSteamCloudSaves = true;
                string file = ASaveGameHelper.GetNewSaveGameFilename(ASaveDirectoryType.SDT_SteamCloudSingleplayer, 5);
                Assert.False(string.IsNullOrEmpty(file));
                ASaveGameInfo info = new ASaveGameInfo();
                info.GameID = "Cloudy";
                // The info is XML-serialized and stored beside the save under cSaveInfoExtension,
                // the pairing LoadSaveGameInfoList reads back.
                MemoryStream infoXml = new MemoryStream();
                new System.Xml.Serialization.XmlSerializer(typeof(ASaveGameInfo)).Serialize(infoXml, info);
                Assert.True(ASteamManager.Instance.SaveCloudFile(file, new byte[] { 9, 8, 7 }));
                Assert.True(ASteamManager.Instance.SaveCloudFile(file + ASaveGameHelper.cSaveInfoExtension, infoXml.ToArray()));

                // Next run: the cloud save is listed and loads back
                StartRun("anna");
                StartSteam();
                ASaveDirectoryType type = ASaveDirectoryType.SDT_SteamCloudSingleplayer;
                List<ASaveGameInfo> saves = ASaveGameHelper.LoadSaveGameInfoList(ref type);
                Assert.Contains(saves, s => s.GameID == "Cloudy");
                Assert.Equal(new byte[] { 9, 8, 7 }, ASteamManager.Instance.LoadRemoteFile(file).ToArray());
                // A fresh name differs from the one now in use, so a new save would not overwrite
                // this one.
                Assert.NotEqual(file, ASaveGameHelper.GetNewSaveGameFilename(ASaveDirectoryType.SDT_SteamCloudSingleplayer, 5));
            }
            finally
            {
                ASteamManager.AllowSteamCloudSaves = false;
            }
        }
    }
}
