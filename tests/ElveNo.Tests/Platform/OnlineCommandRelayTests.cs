using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Platform
{
    public class OnlineCommandRelayTests : PlatformWorld
    {
        private class RunLog : ICommandListener
        {
            public List<int> Runs = new List<int>();
            public GameObject Target;

            public void CommandExecuted(ACommand cmd)
            {
                Runs.Add(cmd.CommandID);
            }

            public GameObject GetListenTarget()
            {
                return Target;
            }
        }

        private ANetworkManager host;
        private ANetworkManager client;
        private readonly List<string> heardByHost = new List<string>();
        private readonly List<string> heardByClient = new List<string>();

        /// <summary>
        /// The host's game (two humans, or a human and the second player's type), and a client
        /// joined in this process (sharing its game), with the map loaded on both.
        /// </summary>
        private AGame StartOnlineGame(APlayerType second = APlayerType.PT_Human)
        {
            StartRun("net");
            host = ANetworkManager.Instance;
            host.Port = 0;
            host.SetupHost();
            LaunchGame(APlayerType.PT_Human, second);
            client = new GameObject("Client").AddComponent<ANetworkManager>();
            ANetworkManager.Instance = host;
            host.MessageReceived += (conn, msg) => { if (msg.MessageType == NetworkMessageType.NTM_GameCommand) heardByHost.Add(msg.TextPayload); };
            client.MessageReceived += (conn, msg) => { if (msg.MessageType == NetworkMessageType.NTM_GameCommand) heardByClient.Add(msg.TextPayload); };
            client.SetupClient("127.0.0.1:" + host.Port);
            RunUntil(() => host.Connections.Count == 1);
            client.ClientGameMapLoadComplete();
            return AGame.Instance;
        }

        private static void WaitForTurnOf(AGame game, int playerNum)
        {
            RunUntil(() => game.CurrentPhase == GamePhase.cPhasePlayerAction && game.GetCurrentPlayerNum() == playerNum);
        }

        private static RunLog Watch(APlayer player)
        {
            RunLog log = new RunLog { Target = player.gameObject };
            ACommandExecutor executor = log.Target.GetComponent<ACommandExecutor>() ?? log.Target.AddComponent<ACommandExecutor>();
            executor.Listeners.Add(log);
            return log;
        }

        [Fact]
        public void ACommandOfEitherMachinesTurnRunsOnTheHostAndTheClientInTheHostsOrder()
        {
            AGame game = StartOnlineGame();
            RunLog hostLog = Watch(game.GetPlayer(1));
            RunLog clientLog = Watch(game.GetPlayer(2));

            // The host's turn: made there, run there and sent to the client, which runs it too
            WaitForTurnOf(game, 1);
            ACommandManager.Instance.CommandClearCurrentTech(1);
            RunUntil(() => hostLog.Runs.Count == 2);
            Assert.Empty(heardByHost);
            Assert.StartsWith("1,", heardByClient[0]);
            Assert.Equal(new List<int> { 1, 1 }, hostLog.Runs);
            host.SetReadyForNextPhase();

            // The client's turn: asked of the host, which orders and runs it, then the client does
            WaitForTurnOf(game, 2);
            ANetworkManager.Instance = client;
            ACommandManager.Instance.CommandClearCurrentTech(2);
            Assert.False(ACommandManager.Instance.HasAnyQueuedOrPendingCommands());
            ANetworkManager.Instance = host;
            RunUntil(() => clientLog.Runs.Count == 2);
            Assert.StartsWith("0,", heardByHost[0]);
            Assert.StartsWith("2,", heardByClient[1]);
            Assert.Equal(new List<int> { 2, 2 }, clientLog.Runs);
            Assert.Equal(2, ACommandManager.Instance.LastExecutedCommandID);
            Assert.Equal(2, client.LastReceivedCommandID);
        }

        [Fact]
        public void AnAIsFirstTurnDrawsItsGeneratorOnTheClientToo()
        {
            AGame game = StartOnlineGame(APlayerType.PT_AI);
            APlayer ai = game.GetPlayer(2);

            // The AI's turn as the client meets it (the host plays it): its generator is drawn from the game's there too
            ANetworkManager.Instance = client;
            game.CurrentPhase = GamePhase.cPhasePlayerAction;
            game.DoNetworkGamePhase(ai);
            ANetworkManager.Instance = host;
            Assert.NotNull(ai.AIRand);
        }

        [Fact]
        public void TheHostRefusesACommandOutOfItsPlayersTurnOrForAnotherPlayer()
        {
            AGame game = StartOnlineGame();
            RunLog clientLog = Watch(game.GetPlayer(2));
            RunLog hostLog = Watch(game.GetPlayer(1));
            WaitForTurnOf(game, 1);

            // The client's player out of its turn, and the host's player from the client
            ANetworkManager.Instance = client;
            ACommandManager.Instance.CommandClearCurrentTech(2);
            ACommandManager.Instance.CommandClearCurrentTech(1);
            ANetworkManager.Instance = host;
            RunUntil(() => host.RefusedCommands.Count == 2);
            HeadlessEngine.RunFrames(5);
            Assert.Empty(heardByClient);
            Assert.Empty(clientLog.Runs);
            Assert.Empty(hostLog.Runs);
            Assert.Contains("not the turn", host.RefusedCommands[0]);
            Assert.Contains("not played by", host.RefusedCommands[1]);
            Assert.Equal(0, ACommandManager.Instance.ExecutableCommandID);
        }

        [Fact]
        public void AnEventOpensOnItsPlayersMachineOnlyAndItsChoiceRunsThroughTheHost()
        {
            AGame game = StartOnlineGame();
            client.SetLocalPlayer(2);
            WaitForTurnOf(game, 1);
            host.SetReadyForNextPhase();
            WaitForTurnOf(game, 2);
            ACard card = ACard.FindFromText("EVENTS-WANDERINGSCHOLAR", out ADeck deck);
            GameObject dialog = AUIManager.Instance.ExplorationEventDialog;

            // On the host the client's event neither opens nor plays
            game.ShowOrPlayCard(card, 2);
            Assert.False(dialog.activeSelf);
            Assert.True(game.IsCardQueueEmpty());

            // On the client it opens; the choice is asked of the host, which orders it for both
            ANetworkManager.Instance = client;
            game.ShowOrPlayCard(card, 2);
            Assert.True(dialog.activeSelf);
            dialog.GetComponent<ACardPlayDialog>().OnChoiceSelected(1);
            ANetworkManager.Instance = host;
            RunUntil(() => client.LastReceivedCommandID == 1);
            Assert.False(dialog.activeSelf);
            string order = (int)CommandType.CT_PlayCardOption + ",2";
            Assert.StartsWith("0," + order, heardByHost[0]);
            Assert.StartsWith("1," + order, heardByClient[0]);
        }

        [Fact]
        public void TheHostsTurnStartEventAnsweredAtOncePays()
        {
            AGame game = StartOnlineGame();
            client.SetLocalPlayer(2);
            AGameData gd = game.GetPlayer(1).GetComponent<AGameData>();
            string clientPhase = "";
            client.MessageReceived += (conn, msg) => { if (msg.MessageType == NetworkMessageType.NTM_GamePhaseNotification) clientPhase = msg.TextPayload; };

            // The host ends its turn (its commands locked), then the client its own
            WaitForTurnOf(game, 1);
            game.DoNextThing(true);
            RunUntil(() => clientPhase.StartsWith((int)GamePhase.cPhasePlayerAction + ",2,"));
            ANetworkManager.Instance = client;
            game.DoNextThing(true);
            ANetworkManager.Instance = host;

            // The host's next turn starts with its event (Wandering Scholar), answered in the frame it opens: paid for
            RunUntil(() => game.CurrentPhase == GamePhase.cPhaseTurnStart && game.GetCurrentPlayerNum() == 1);
            GameObject dialog = AUIManager.Instance.ExplorationEventDialog;
            Assert.True(dialog.activeSelf);
            float coin = gd.GetFloatValue(APlayer.cResCoin);
            dialog.GetComponent<ACardPlayDialog>().OnChoiceSelected(0);
            Assert.Equal(coin - 10f, gd.GetFloatValue(APlayer.cResCoin));
        }

        [Fact]
        public void TheClientsTurnStartEventAnsweredAtOncePays()
        {
            AGame game = StartOnlineGame();
            client.SetLocalPlayer(2);
            AGameData gd = game.GetPlayer(2).GetComponent<AGameData>();
            WaitForTurnOf(game, 1);
            host.SetReadyForNextPhase();

            // The client's turn starts with its event, answered in the frame it opens: the host orders it
            RunUntil(() => game.CurrentPhase == GamePhase.cPhaseTurnStart && game.GetCurrentPlayerNum() == 2);
            ANetworkManager.Instance = client;
            game.ShowOrPlayCard(ACard.FindFromText("EVENTS-WANDERINGSCHOLAR", out ADeck deck), 2);
            float coin = gd.GetFloatValue(APlayer.cResCoin);
            AUIManager.Instance.ExplorationEventDialog.GetComponent<ACardPlayDialog>().OnChoiceSelected(0);
            ANetworkManager.Instance = host;
            WaitForTurnOf(game, 2);
            RunUntil(() => client.LastReceivedCommandID == 1);
            // 10 coins paid on the host and 10 on the client, which share this process's game
            Assert.Equal(coin - 20f, gd.GetFloatValue(APlayer.cResCoin));
        }

        [Fact]
        public void ANationalSpiritPickedOnTheClientIsOrderedByTheHost()
        {
            AGame game = StartOnlineGame();
            client.SetLocalPlayer(2);
            ADomainManager domains = game.GetPlayer(2).GetComponent<ADomainManager>();
            game.GetPlayer(2).SetResearched("TECHAGE2-BASE");
            WaitForTurnOf(game, 1);
            host.SetReadyForNextPhase();
            WaitForTurnOf(game, 2);

            // The client's pick is asked of the host: chosen only once the host has ordered it
            ANetworkManager.Instance = client;
            AUIManager.Instance.NationalSpiritSelectDialog.GetComponent<ANationalSpiritSelectDialog>().SelectChoice("SAGES");
            Assert.False(domains.HasDomainSpecialization("SAGES"));
            ANetworkManager.Instance = host;
            RunUntil(() => client.LastReceivedCommandID == 1);
            Assert.True(domains.HasDomainSpecialization("SAGES"));
            Assert.StartsWith("0," + (int)CommandType.CT_SelectDomainSpecialization + ",2", heardByHost[0]);
        }

        [Fact]
        public void ACitysStrikeAimedOnTheClientIsOrderedByTheHost()
        {
            AGame game = StartOnlineGame();
            client.SetLocalPlayer(2);
            APlayer plr = game.GetPlayer(2);
            ACity city = plr.GetAllCities()[0];
            ALocation beside = city.GetLocation().GetAdjacentLocations().Find(l => l.GetTerrainType().HasTag("Land"));
            AEntityCharacter enemy = (AEntityCharacter)AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get("U_WARRIOR"), game.GetPlayer(1), beside), "U_WARRIOR", beside, 1, false);
            AGameData health = enemy.GetComponent<AGameData>();
            plr.SetDiplomaticRelationship(1, DiplomaticRelationship.DR_War, false);
            plr.SetResearched("TECHAGE1-ARCHERY");
            WaitForTurnOf(game, 1);
            host.SetReadyForNextPhase();
            WaitForTurnOf(game, 2);

            // The client's strike is asked of the host: struck only once the host has ordered it
            ANetworkManager.Instance = client;
            AInputHandler.Instance.BeginCityAttack(city);
            AInputHandler.Instance.UseCityAttack(enemy);
            Assert.Equal(20f, health.GetFloatValue(AEntityCharacter.cStatHealth));
            ANetworkManager.Instance = host;
            RunUntil(() => client.LastReceivedCommandID == 1);
            // 5 health off on the host and 5 on the client, which share this process's game
            Assert.Equal(10f, health.GetFloatValue(AEntityCharacter.cStatHealth));
            Assert.StartsWith("0," + (int)CommandType.CT_PlayCard + ",2", heardByHost[0]);
        }
    }
}
