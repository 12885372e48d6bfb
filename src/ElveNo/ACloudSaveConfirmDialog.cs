/*
 * Shows progress of a hot-seat save upload. OpenDialog(Transform) sets the title and uploading
 * text, locks and rewires the confirm button, then opens the dialog. UpdateStatus then reports
 * progress and unlocks confirm once complete. Confirming closes and, unless disabled through
 * SetReturnToMainMenuOnClose, returns to the main menu flagged for the hot-seat lobby.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo {
    /// <summary>
    /// Dialog that confirms a cloud save has been uploaded.
    /// </summary>
    public class ACloudSaveConfirmDialog : ADialogBase {
        public TMP_Text TitleText;
        public TMP_Text StatusText;
        public Button ConfirmButton;

        /// <summary>
        /// Defaults to true, so confirming leaves for the main menu unless it is turned off.
        /// </summary>
        protected bool ReturnToMainMenuOnClose = true;

        public override bool OpenDialog(GameObject target, float visualDelay = 0) {
            return base.OpenDialog(target, visualDelay);
        }

        public void OpenDialog(Transform parentTransform) {
            if (ConfirmButton != null) {
                string confirmLocked = AStringTable.Instance.GetString("UI-HotSeatSave-ConfirmButton");
                AUIHelpers.SetFirstChildTMPTextOrTextRecursively(ConfirmButton.transform, confirmLocked);
                // Locked until UpdateStatus reports completion, so the dialog can't be dismissed
                // mid-upload.
                ConfirmButton.interactable = false;
                // Clearing the listeners first keeps reopening the dialog from stacking duplicate
                // click handlers.
                ConfirmButton.onClick.RemoveAllListeners();
                ConfirmButton.onClick.AddListener(OnConfirmButtonClicked);
            }

            if (TitleText != null) {
                TitleText.text = AStringTable.Instance.GetString("UI-HotSeatSave-Title");
            }

            if (StatusText != null) {
                StatusText.text = AStringTable.Instance.GetString("UI-HotSeatSave-UploadingSave");
            }

            OpenDialog(null, 0);
        }

        public void SetReturnToMainMenuOnClose(bool returnToMainMenuOnClose) {
            ReturnToMainMenuOnClose = returnToMainMenuOnClose;
        }

        public void UpdateStatus(string statusMessage, bool isComplete, bool hasFailed) {
            if (StatusText != null) {
                StatusText.text = statusMessage;
                // The color is reset to white on each call, so a later message is not left red
                // from an earlier failure.
                StatusText.color = Color.white;
                if (hasFailed) {
                    StatusText.color = Color.red;
                }
            }

            // Only ever unlocks. An incomplete status never locks the button again.
            if (isComplete && ConfirmButton != null) {
                ConfirmButton.interactable = isComplete;
            }
        }

        public void OnConfirmButtonClicked() {
            CloseDialog();
            if (ReturnToMainMenuOnClose) {
                AApplicationState.Instance.MoveToHotseatLobbyOnLoad = true;
                AApplicationState.Instance.GoToMainMenu();
            }
        }

        public override bool HandleEscapePressed() {
            // Escape confirms only when the button is unlocked, and returns true either way, so
            // Escape is consumed while the upload is running.
            if (gameObject.activeInHierarchy && ConfirmButton.interactable) {
                OnConfirmButtonClicked();
            }
            return true; // Captures the ESC regardless.
        }
    } // End class
}
