using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// An icon shown over a location.
	/// </summary>
	public class AGoodsIcon : MonoBehaviour
	{
	}
}
