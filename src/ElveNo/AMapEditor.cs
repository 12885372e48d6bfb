/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace ElveNo
{
	public class AMapEditor : MonoBehaviour
	{
	}
}
