using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A pop-up text shown by the UI manager; ID lets it find and replace an existing popup.
	/// </summary>
	public class APopupText : MonoBehaviour
	{
		public string ID;
	}
}
