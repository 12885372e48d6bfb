using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One player action waiting in ACommandManager, and the command passed to
	/// ICommandListener.CommandExecuted once it ran.
	/// </summary>
	public class ACommand
	{
		public CommandType Type;
		// Player issuing the command
		public int PlayerNum;
		// Object the command acts on (unit, city tile, player...); null for none
		public GameObject Target;
		// Shown with the undo step (card ID, power ID...)
		public string Context;
		// False for commands that cannot be taken back: they are not captured for undo, and when
		// ClearsUndo is set they wipe the player's undo history (others have seen their result)
		public bool Undoable = true;
		public bool ClearsUndo = false;
		// False for the inner steps of a chain (a path move): the undo step stays open until the last
		public bool IsTerminal = true;
		// The action itself
		public Action Run;
		// Online: the order the host gave the command in (0 offline, and for commands kept local)
		public int CommandID;

		public override string ToString()
		{
			string targetName = (Target != null) ? Target.name : "none";
			return string.Format("{0} player {1} target {2} context {3}", Type, PlayerNum, targetName, Context);
		}
	}
}
