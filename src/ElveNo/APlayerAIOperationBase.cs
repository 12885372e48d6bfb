using System;

namespace ElveNo
{
	/// <summary>
	/// Base of the AI's multi-turn operations (saved polymorphically in APlayerAIState).
	/// </summary>
	[Serializable]
	public abstract class APlayerAIOperationBase
	{
		public virtual void PostLoad()
		{
		}
	}
}
