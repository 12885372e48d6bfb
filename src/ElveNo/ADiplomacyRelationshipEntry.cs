/*
 * Holds inspector references for one relationship entry: an overlay object and its button object.
 */
namespace ElveNo
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;


	public class ADiplomacyRelationshipEntry : MonoBehaviour
	{
		public GameObject VisualizedPlayerOverlay;
		public GameObject ButtonComp;
	}
}
