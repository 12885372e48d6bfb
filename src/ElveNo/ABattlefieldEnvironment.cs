/*
 * Holds one city prefab for each of five eras, grouped in the Inspector; the class has no logic.
 */
using UnityEngine;

namespace ElveNo
{
	public class ABattlefieldEnvironment : MonoBehaviour
	{
        #region Variables

		[Header ("CityEraPrefabs")]
		public GameObject StoneEraCity;
		public GameObject AncientEraCity;
		public GameObject MiddleEraCity;
		public GameObject ModernEraCity;
		public GameObject FutureEraCity;

        #endregion
	}	// Class
}	// Namespace
