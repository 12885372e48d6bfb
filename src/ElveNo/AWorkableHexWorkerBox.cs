/*
 * Shows a worker slot's state by switching its worker and blocked sprites separately.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	public class AWorkableHexWorkerBox : MonoBehaviour
	{
		public GameObject WorkerSprite;
		public GameObject BlockedSprite;

		public void ShowWorker(bool worker, bool blocked)
		{
			WorkerSprite.SetActive(worker);
			BlockedSprite.SetActive(blocked);
		}
	}
}
