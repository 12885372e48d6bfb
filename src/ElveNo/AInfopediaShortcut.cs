using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Opens the infopedia at a topic; InfopediaContentCode names it.
	/// </summary>
	public class AInfopediaShortcut : MonoBehaviour
	{
		public string InfopediaContentCode;
	}
}
