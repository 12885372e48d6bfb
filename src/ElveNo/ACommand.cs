using System;

namespace ElveNo
{
	/// <summary>
	/// A command that has run, as passed to ICommandListener.CommandExecuted.
	/// </summary>
	public class ACommand
	{
	}
}
