using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The megaproject dialog and its stage launch animation.
	/// </summary>
	public class AMegaprojectViewDialog : ADialogBase
	{
		public GameObject LaunchAnim;
		// A button per stage of each megaproject (a click launches that stage)
		public GameObject StageContainer;
		public GameObject StageButtonPrefab;
		protected System.Collections.Generic.List<GameObject> StageButtons = new System.Collections.Generic.List<GameObject>();
		protected StageLaunchAnimState LaunchState = StageLaunchAnimState.SLAS_None;
		protected float LaunchTime = 0f;
		// The last stage attempt's outcome, shown when the countdown ends
		public bool LastLaunchSucceeded = false;

		public override bool OpenDialog(GameObject target, float visualDelay = 0f)
		{
			bool result = base.OpenDialog(target, visualDelay);
			Refresh();
			return result;
		}

		/// <summary>
		/// The stages of the megaprojects with their state for the player on screen.
		/// </summary>
		public void Refresh()
		{
			foreach (GameObject old in StageButtons)
			{
				Destroy(old);
			}
			StageButtons.Clear();
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (plr == null || StageContainer == null || StageButtonPrefab == null)
			{
				return;
			}
			foreach (AMegaprojectInfo info in AMegaprojectManager.Instance.Projects)
			{
				foreach (AMegaprojectStage stage in info.Stages)
				{
					GameObject obj = Instantiate(StageButtonPrefab, StageContainer.transform);
					obj.name = stage.StageID;
					obj.SetActive(true);
					AMegaprojectStageButton stageButton = obj.GetComponent<AMegaprojectStageButton>();
					MegaprojectStageState state = plr.GetMegaprojectStageStateFromData(info.ID, stage.StageID);
					stageButton.Setup(info.ID, stage.StageID, state != MegaprojectStageState.MSS_Locked, null, AMegaprojectManager.Instance.GetStageDisplayName(info.ID, stage.StageID) + " (" + AStringTable.Instance.GetString("UI-Megaprojects-State-" + state) + ")");
					string projectID = info.ID;
					string stageID = stage.StageID;
					stageButton.ButtonObj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => ACommandManager.Instance.CommandMegaprojectAttemptStage(plr.PlayerNum, projectID, stageID));
					StageButtons.Add(obj);
				}
			}
		}

		/// <summary>
		/// Moves the launch overlay to a state: started shows it, the countdown runs the clock,
		/// the result shows success or failure, none hides it.
		/// </summary>
		public void ShowLaunchAnim(StageLaunchAnimState animState)
		{
			LaunchState = animState;
			if (LaunchAnim == null)
			{
				return;
			}
			AMegaprojectLaunchAnim anim = LaunchAnim.GetComponent<AMegaprojectLaunchAnim>();
			switch (animState)
			{
				case StageLaunchAnimState.SLAS_None:
					LaunchAnim.SetActive(false);
					break;
				case StageLaunchAnimState.SLAS_Started:
					LaunchAnim.SetActive(true);
					LaunchTime = 0f;
					if (anim != null)
					{
						anim.Setup();
						SetActiveSafe(anim.SuccessTextObj, false);
						SetActiveSafe(anim.FailureTextObj, false);
					}
					break;
				case StageLaunchAnimState.SLAS_Countdown:
					LaunchAnim.SetActive(true);
					LaunchTime = 0f;
					break;
				case StageLaunchAnimState.SLAS_Result:
					LaunchAnim.SetActive(true);
					if (anim != null)
					{
						SetActiveSafe(anim.SuccessTextObj, LastLaunchSucceeded);
						SetActiveSafe(anim.FailureTextObj, !LastLaunchSucceeded);
					}
					break;
			}
		}

		public override void Update()
		{
			base.Update();
			if (LaunchState == StageLaunchAnimState.SLAS_Countdown && LaunchAnim != null)
			{
				LaunchTime += Time.deltaTime;
				AMegaprojectLaunchAnim anim = LaunchAnim.GetComponent<AMegaprojectLaunchAnim>();
				if (anim != null)
				{
					anim.UpdateLaunchAnim(LaunchTime);
				}
			}
		}

		protected static void SetActiveSafe(GameObject obj, bool active)
		{
			if (obj != null)
			{
				obj.SetActive(active);
			}
		}
	}
}
