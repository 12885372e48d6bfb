using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Settings of a spawned effect.
	/// </summary>
	public class AFXData : MonoBehaviour
	{
		/// <summary>
		/// Shown only when its location is revealed to the viewing player.
		/// </summary>
		public bool ShowIfRevealed;
	}
}
