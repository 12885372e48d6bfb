/*
 * Drives the megaproject launch animation panel. Setup binds the overlay button to close the view
 * dialog, and the countdown trigger asks that dialog to show its countdown state. UpdateLaunchAnim
 * writes the elapsed time into the countdown text, and SetFlag swaps the displayed flag sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace ElveNo
{
    public class AMegaprojectLaunchAnim : MonoBehaviour {

        public GameObject StageLaunchAnimCountdown;
        public GameObject ViewDialog;
        public GameObject ButtonObj;
        public GameObject SuccessTextObj;
        public GameObject FailureTextObj;
        public GameObject FlagObj;

        public void Setup()
        {
            Button overlayButton = ButtonObj.GetComponent<Button>();
            // Clearing listeners first keeps repeated Setup calls from stacking close handlers.
            overlayButton.onClick.RemoveAllListeners();
            overlayButton.onClick.AddListener(delegate ()
            {
                ViewDialog.GetComponent<AMegaprojectViewDialog>().CloseDialog();
            });
        }

        public void OnSpaceRaceCountdownAnimTrigger()
        {
            ViewDialog.GetComponent<AMegaprojectViewDialog>().ShowLaunchAnim(StageLaunchAnimState.SLAS_Countdown);
        }

        /// <summary>
        /// Counts up as seconds, centiseconds and a cosmetic third field, two digits each.
        /// </summary>
        public void UpdateLaunchAnim(float deltaTime)
        {
            // Negative input is shown as a zero time.
            if (deltaTime < 0.0f)
            {
                deltaTime = 0.0f;
            }
            TextMeshProUGUI text = StageLaunchAnimCountdown.GetComponent<TextMeshProUGUI>();

            // For example, 1.25 gives seconds 1, centiseconds 25 and a third field of (25 + 37) %
            // 100 = 62, shown as 01:25:62.
            int seconds = Mathf.FloorToInt(deltaTime);
            int centisecs = Mathf.FloorToInt((deltaTime - seconds) * 100.0f);
            int ns = ((centisecs + 37) % 100);

            // Hack for the first second of the timer as it will be only 1 second off
            if ((seconds == 0 && centisecs == 0) || (seconds >= 3))
            {
                ns = 0;
            }
            string formattedText = string.Format("{0}:{1}:{2}", seconds.ToString("D2"), centisecs.ToString("D2"), ns.ToString("D2"));
            text.text = formattedText;
        }

        public void SetFlag(Sprite flagSprite)
        {
            FlagObj.GetComponent<Image>().sprite = flagSprite;
        }

    }
}
