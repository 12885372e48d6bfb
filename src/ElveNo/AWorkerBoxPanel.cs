/*
 * Turns clicks on a worker box panel into worker count changes: a left click adds one worker and a
 * right click removes one. The change goes to the hex entry if it is set, otherwise to the worker
 * entry; other buttons do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
	public class AWorkerBoxPanel : MonoBehaviour, IPointerClickHandler
	{
		public AWorkableHexEntry WorkableHexEntry;
		public ACityPanelWorkerEntry WorkerEntry;

		public void OnPointerClick(PointerEventData eventData)
		{
			// handle right clicking
			if (eventData.button == PointerEventData.InputButton.Right)
			{
				if (WorkableHexEntry != null)
				{
					WorkableHexEntry.OnAdjustWorkerCount(-1);
				}
				else if (WorkerEntry != null)
				{
					WorkerEntry.OnAdjustWorkerCount(-1);
				}
			}
			// handle left clicking
			else if (eventData.button == PointerEventData.InputButton.Left)
			{
				if (WorkableHexEntry != null)
				{
					WorkableHexEntry.OnAdjustWorkerCount(1);
				}
				else if (WorkerEntry != null)
				{
					WorkerEntry.OnAdjustWorkerCount(1);
				}
			}
		}
	}
}
