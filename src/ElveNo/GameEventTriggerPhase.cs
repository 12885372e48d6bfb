/*
 * Enumerates when game events trigger: nation turn start, pre-combat, post-combat, or manually.
 */
namespace ElveNo
{
	public enum GameEventTriggerPhase
	{
        ETP_NationBeginTurn,

		ETP_PreCombat,

		ETP_PostCombat,
		
		ETP_Manual
	}
}
