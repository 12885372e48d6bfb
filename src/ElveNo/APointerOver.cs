using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
	/// <summary>
	/// Base of UI elements that react to the pointer entering and leaving them; entering plays the
	/// UI pointer-enter sound.
	/// </summary>
	public class APointerOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public bool PlayEnterSound = true;
		public bool PlayExitSound = false;

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			if (ASoundManager.Instance != null)
			{
				ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXUIPointerEnter);
			}
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			// No sound is mapped to the pointer leaving.
		}
	}
}
