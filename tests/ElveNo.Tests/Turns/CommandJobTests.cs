/*
 * These tests drive game commands in a headless game built by TurnWorld.Create. Commands are
 * queued through ACommandManager, run by a frame, recorded by the acting player's AUndoManager and
 * reversed by an undo command that is itself queued. CommandJobTests follows one social fabric
 * command from queue to undo, including a card buff it takes back. CommandRuleTests covers the
 * command lock, a player message clearing the undo steps, and a choice message becoming an alert.
 * Each test builds a fresh game, and TurnWorld.Create resets the engine first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class CommandJobTests
    {
        [Fact]
        public void CommandRunsThroughTheManagerAndUndoTakesItBack()
        {
            // The game has one human (player 1) and one AI (player 2).
            AGame game = TurnWorld.Create(1, 1);
            APlayer human = game.GetPlayer(1);
            AGameData gd = human.GetComponent<AGameData>();
            AUndoManager undoMan = human.GetComponent<AUndoManager>();
            // The turn start gives the points, its card effect capturing the data first: the
            // turn's first command is still undone to the turn's own values
            undoMan.CaptureUndoStateGameData(human);
            // The 3 wildcard points are all spent by the command below: 3 before it, 0 after it,
            // and 3 again after the undo.
            gd.SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 3f);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            // The value is read once the human is acting, so the +3 and the undo are measured
            // against the turn's own Stability.
            float before = human.GetSocialFabricValue("Stability");
            // An event's buff on a unit, taken back with the turn's first command
            ALocation loc = Cards.CardWorld.Location(6, 6);
            loc.transform.SetParent(game.LocationsRoot.transform, false);
            AGameData warrior = AEntity.CreateEntity(null, "U_WARRIOR", loc, 1, false).GetComponent<AGameData>();
            float command = warrior.GetFloatValue("StatCommand");
            // WARDRUMS adds 3 to StatCommand on player 1's warrior. The undo at the end is
            // expected to remove it along with the points.
            Cards.CardWorld.Card("EVENTS-WARDRUMS").Play(null, null, human);
            Assert.Equal(command + 3f, warrior.GetFloatValue("StatCommand"));

            // This spends 3 wildcard points on Stability. The command is only queued, so nothing
            // changes until a frame runs.
            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { "Stability", 3 } });
            Assert.True(ACommandManager.Instance.HasAnyQueuedOrPendingCommands());
            HeadlessEngine.RunFrame(); // AGame.LateUpdate executes the commands
            Assert.False(ACommandManager.Instance.HasAnyQueuedOrPendingCommands());
            Assert.Equal(before + 3f, human.GetSocialFabricValue("Stability"));
            Assert.Equal(0f, gd.GetFloatValue(APlayer.cResSocialFabricWildcardPoints));
            // The undo manager records the command type it would reverse, and the tooltip text
            // below is expected to be derived from it.
            Assert.Equal(CommandType.CT_SocialFabricPoints, undoMan.GetUndoCommandType());
            // The undo button's tooltip says what an undo takes back
            AUIManager.Instance.RefreshUndoInternal();
            Assert.Equal("Undo the social fabric points", AUIManager.Instance.UndoButton.GetComponent<AUndoButton>().ButtonObj.GetComponent<ATooltip>().RawText);

            // Undo goes through the queue like any other command, so it needs a frame too.
            ACommandManager.Instance.CommandUndo();
            HeadlessEngine.RunFrame();
            Assert.Equal(before, human.GetSocialFabricValue("Stability"));
            Assert.Equal(3f, gd.GetFloatValue(APlayer.cResSocialFabricWildcardPoints));
            // Undoing the only recorded command leaves nothing more to undo.
            Assert.False(undoMan.CanPotentiallyUndo());
            Assert.Null(warrior.FindExistingBuff("WARDRUMS"));
            // Unity's == reports destroyed objects as null, which is why the buff check above and
            // the stat check here test the warrior's state rather than the object itself.
            Assert.Equal(command, warrior.GetFloatValue("StatCommand"));
        }
    }

    /// <summary>
    /// These tests check the rules the command manager and messages follow, outside the
    /// single-command path traced above.
    /// </summary>
    public class CommandRuleTests
    {
        [Fact]
        public void LockedCommandsOfTheLocalHumanAreRefusedButNotTheAIs()
        {
            AGame game = TurnWorld.Create(1, 1);
            ACommandManager.Instance.SetCommandLocked(true);
            // Player 1 is the local human, so while locked this command is refused outright and
            // never queued.
            ACommandManager.Instance.CommandClearCurrentTech(1);
            Assert.False(ACommandManager.Instance.HasAnyQueuedOrPendingCommands());
            // The AI's command is accepted into PendingCommands despite the lock.
            ACommandManager.Instance.CommandClearCurrentTech(2);
            Assert.Equal(1, ACommandManager.Instance.PendingCommands.Count);
            // Locked, only a forced execution runs them
            ACommandManager.Instance.ExecuteCommands(false);
            // An unforced execution leaves the AI's command pending.
            Assert.Equal(1, ACommandManager.Instance.PendingCommands.Count);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.False(ACommandManager.Instance.HasAnyQueuedOrPendingCommands());
        }

        [Fact]
        public void PlayerMessageCannotBeUndoneAndClearsTheUndoSteps()
        {
            AGame game = TurnWorld.Create(1, 1);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            APlayer human = game.GetPlayer(1);
            AUndoManager undoMan = human.GetComponent<AUndoManager>();
            // One point is enough for a Stability command, so there is an undo step for the
            // message to clear.
            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 1f);
            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { "Stability", 1 } });
            HeadlessEngine.RunFrame();
            Assert.True(undoMan.CanPotentiallyUndo());

            APlayerMessage msg = new APlayerMessage();
            msg.FromPlayer = 1;
            msg.ToPlayer = 2;
            msg.MessageType = PlayerMessageType.PMT_Greeting;
            // The message is a greeting from player 1 to player 2.
            ACommandManager.Instance.CommandPlayerMessage(msg, false);
            HeadlessEngine.RunFrame();

            // Sending a message is not undoable, and it also removes the undo step recorded before
            // it.
            Assert.False(undoMan.CanPotentiallyUndo());
            // The same message instance is expected as player 2's first stored message.
            Assert.Same(msg, game.GetPlayer(2).GetPlayerMessage(0));
        }

        [Fact]
        public void ChoiceMessageToAHumanIsARequiredAlert()
        {
            // Two humans and no AI, so player 2 is a human who is not acting yet.
            AGame game = TurnWorld.Create(2, 0);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            APlayerMessage msg = new APlayerMessage();
            msg.FromPlayer = 1;
            msg.ToPlayer = 2;
            msg.MessageType = PlayerMessageType.PMT_Choice;
            // The id returned here is what the alert must carry as its TargetParam.
            int id = game.GetPlayer(2).ReceivePlayerMessage(msg, false);
            // Player 2 is not acting: the alert waits for its turn
            Assert.Null(AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 2));
            // Handling player 2's pending alerts makes the waiting alert visible as a required
            // one.
            AAlertManager.Instance.HandlePendingAlerts(2);
            AGameAlert alert = AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 2);
            Assert.Equal(AGameAlertType.GAT_PlayerMessage, alert.AlertType);
            Assert.Equal(id, alert.TargetParam);
            Assert.Equal(1, alert.SourcePlayerNum);
        }
    }
}
