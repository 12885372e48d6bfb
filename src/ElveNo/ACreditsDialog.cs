/*
 * Closes the credits and returns to the main menu once the animation playing on the first layer of
 * the attached Animator reaches its end, checked every frame; without an Animator the dialog stays
 * open.
 */
using UnityEngine;

namespace ElveNo
{
	public class ACreditsDialog : ADialogBase
	{
		public override void Update()
		{
			base.Update();

			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
				{
					CloseCredits();
				}
			}
		}

		public override bool OpenDialog(GameObject target = null, float visualDelay = 0f)
		{
			bool result = base.OpenDialog(target, visualDelay);
			return result;
		}

		public void CloseCredits()
		{
			CloseDialog();
			AMainMenuPanel.Instance.ReturnToMainMenu();
		}
	}
}
