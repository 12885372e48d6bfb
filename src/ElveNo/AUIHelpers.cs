using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ElveNo
{
	/// <summary>
	/// Shared UI helpers: setting texts on UI objects, creating buttons and prefabs in layouts, and
	/// opening the common message, question and help dialogs.
	/// </summary>
	public static class AUIHelpers
	{
		// The longest name a player may type
		public const int cMaxNameLength = 32;

		/// <summary>
		/// Sets the text of the TextMeshPro or the UI Text component on the object itself.
		/// </summary>
		public static void SetUIText(GameObject textObj, string text)
		{
			if (textObj == null)
			{
				return;
			}

			TMP_Text tmp = textObj.GetComponent<TMP_Text>();
			if (tmp != null)
			{
				tmp.text = text;
				return;
			}

			Text uiText = textObj.GetComponent<Text>();
			if (uiText != null)
			{
				uiText.text = text;
			}
		}

		/// <summary>
		/// Sets the text of the child named childName of parent.
		/// </summary>
		public static void SetChildText(Transform parent, string childName, string text)
		{
			if (parent == null)
			{
				return;
			}

			Transform child = parent.Find(childName);
			if (child != null)
			{
				SetUIText(child.gameObject, text);
			}
		}

		/// <summary>
		/// Sets the first TextMeshPro text found on root or below it; when there is none, the first
		/// UI Text found there.
		/// </summary>
		public static void SetFirstChildTMPTextOrTextRecursively(Transform root, string text)
		{
			if (root == null)
			{
				return;
			}

			TMP_Text tmp = root.GetComponentInChildren<TMP_Text>(true);
			if (tmp != null)
			{
				tmp.text = text;
				return;
			}

			Text uiText = root.GetComponentInChildren<Text>(true);
			if (uiText != null)
			{
				uiText.text = text;
			}
		}

		public static void SetupButton(GameObject parent, string buttonName, string buttonText, UnityAction onClick)
		{
			// The named child button of the parent: its label and its one click action
			Transform child = parent.transform.Find(buttonName);
			if (child == null)
			{
				ALogger.LogWarning("No button " + buttonName + " under " + parent.name);
				return;
			}
			TMP_Text label = child.GetComponentInChildren<TMP_Text>(true);
			if (label != null && buttonText != null)
			{
				label.text = buttonText;
			}
			Button button = child.GetComponent<Button>();
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				if (onClick != null)
				{
					button.onClick.AddListener(onClick);
				}
			}
		}

		public static GameObject CreateButton(GameObject parent, string prefabName, int index, int buttonType, AUILayoutHelper layoutHelper, CanPlayResult playResult, UnityAction onClick, Sprite image, string text, string tooltipText)
		{
			GameObject buttonObj = CreateUIPrefab(prefabName, parent, index, layoutHelper, text);
			if (buttonObj == null)
			{
				return null;
			}
			// Only a button that can be played is clickable
			Button button = buttonObj.GetComponent<Button>();
			if (button != null)
			{
				button.interactable = playResult == CanPlayResult.CPR_CanPlay;
				if (onClick != null)
				{
					button.onClick.AddListener(onClick);
				}
			}
			Image buttonImage = buttonObj.GetComponent<Image>();
			if (image != null && buttonImage != null)
			{
				buttonImage.sprite = image;
			}
			if (!string.IsNullOrEmpty(tooltipText))
			{
				ATooltip tooltip = buttonObj.GetComponent<ATooltip>();
				if (tooltip == null)
				{
					tooltip = buttonObj.AddComponent<ATooltip>();
				}
				tooltip.RawText = tooltipText;
			}
			return buttonObj;
		}

		public static GameObject CreateUIPrefab(string prefabName, GameObject parent, int index, AUILayoutHelper layoutHelper, string text)
		{
			GameObject prefab = Resources.Load<GameObject>(prefabName);
			if (prefab == null)
			{
				ALogger.LogWarning("UI prefab not found: " + prefabName);
				return null;
			}
			return CreateUIPrefabFromObj(prefab, parent, index, layoutHelper, text);
		}

		public static GameObject CreateUIPrefabFromObj(GameObject prefab, GameObject parent, int index, AUILayoutHelper layoutHelper, string text)
		{
			// A copy of the prefab under the parent, placed at its index in the layout grid, with
			// the text on its first text
			GameObject obj = UnityEngine.Object.Instantiate(prefab, parent.transform);
			obj.SetActive(true);
			if (layoutHelper != null)
			{
				int gridWidth = Math.Max(1, layoutHelper.GridWidth);
				int col = layoutHelper.Horizontal ? index % gridWidth : index / gridWidth;
				int row = layoutHelper.Horizontal ? index / gridWidth : index % gridWidth;
				obj.transform.localPosition = new Vector3(layoutHelper.OffsetX + layoutHelper.TransitoryOffsetX + col * layoutHelper.SpacingX,
					layoutHelper.OffsetY + layoutHelper.TransitoryOffsetY + row * layoutHelper.SpacingY, 0f);
			}
			if (text != null)
			{
				TMP_Text label = obj.GetComponentInChildren<TMP_Text>(true);
				if (label != null)
				{
					label.text = text;
				}
			}
			return obj;
		}

		// The message dialog of the game UI, or the one of the main menu.
		static AMessageDialog GetMessageDialog()
		{
			if (AUIManager.Instance != null && AUIManager.Instance.MessageDialog != null)
			{
				return AUIManager.Instance.MessageDialog.GetComponent<AMessageDialog>();
			}
			return AMessageDialog.Instance;
		}

		// Shows the text with the given buttons; null when there is no message dialog.
		static AMessageDialog OpenMessageDialogWithButtons(string messageText, List<string> buttonTexts, float visualDelay)
		{
			AMessageDialog dialog = GetMessageDialog();
			if (dialog == null)
			{
				ALogger.LogWarning("No message dialog to show: " + messageText);
				return null;
			}
			dialog.SetDialogMode(MessageDialogMode.MDM_Message);
			dialog.SetText(messageText);
			dialog.SetButtons(buttonTexts);
			dialog.OpenDialog(null, visualDelay);
			return dialog;
		}

		public static void OpenMessageDialog(string messageText, MessageDialogDelegate onButtonDelegate = null, string buttonText = "", float visualDelay = 0.0f)
		{
			if (string.IsNullOrEmpty(buttonText))
			{
				buttonText = AStringTable.Instance.GetString("UI-Ok");
			}
			AMessageDialog dialog = OpenMessageDialogWithButtons(messageText, new List<string> { buttonText }, visualDelay);
			if (dialog != null)
			{
				dialog.SetResultDelegate(onButtonDelegate);
			}
		}

		// A message without buttons (e.g. "please wait"); the caller closes it.
		public static AMessageDialog OpenInfoDialog(string messageText)
		{
			AMessageDialog dialog = OpenMessageDialogWithButtons(messageText, new List<string>(), 0.0f);
			if (dialog != null)
			{
				dialog.SetResultDelegate(null);
			}
			return dialog;
		}

		public static void DialogYorN(string questionText, UnityAction onYes, UnityAction onNo = null)
		{
			List<string> buttons = new List<string> { AStringTable.Instance.GetString("UI-Yes"), AStringTable.Instance.GetString("UI-No") };
			AMessageDialog dialog = OpenMessageDialogWithButtons(questionText, buttons, 0.0f);
			if (dialog != null)
			{
				dialog.SetResultDelegates(new List<UnityAction> { onYes, onNo });
			}
		}

		public static void DialogTextEntry(string promptText, string defaultText, TextEntryDelegate onEntered)
		{
			List<string> buttons = new List<string> { AStringTable.Instance.GetString("UI-Ok"), AStringTable.Instance.GetString("UI-Cancel") };
			AMessageDialog dialog = OpenMessageDialogWithButtons(promptText, buttons, 0.0f);
			if (dialog != null)
			{
				dialog.SetTextEntryMode(true, defaultText);
				dialog.SetTextEntryResultDelegate(onEntered);
			}
		}

		public static void OpenHelpDialog(string msg, string auxMsg, VideoClip helpVideo, bool playSound, MessageDialogDelegate onButtonDelegate, string dismissText, string pediaText)
		{
			AHelpDialog dialog = PrepareHelpDialog(msg, auxMsg, onButtonDelegate, dismissText, pediaText);
			if (dialog == null)
			{
				return;
			}
			dialog.SetVideo(helpVideo);
			OpenPreparedHelpDialog(dialog, playSound);
		}

		public static void OpenHelpDialog(string msg, string auxMsg, Sprite helpSprite, bool playSound, MessageDialogDelegate onButtonDelegate, string dismissText, string pediaText)
		{
			AHelpDialog dialog = PrepareHelpDialog(msg, auxMsg, onButtonDelegate, dismissText, pediaText);
			if (dialog == null)
			{
				return;
			}
			dialog.SetSprite(helpSprite);
			OpenPreparedHelpDialog(dialog, playSound);
		}

		// The help dialog of the game UI with the topic text, its title line (auxMsg) and its buttons:
		// dismiss (button 0 of the delegate) and, when there is an infopedia link, the infopedia (button 2).
		static AHelpDialog PrepareHelpDialog(string msg, string auxMsg, MessageDialogDelegate onButtonDelegate, string dismissText, string pediaText)
		{
			if (AUIManager.Instance == null || AUIManager.Instance.ViewHelpDialog == null)
			{
				ALogger.LogWarning("No help dialog to show: " + msg);
				return null;
			}
			AHelpDialog dialog = AUIManager.Instance.ViewHelpDialog.GetComponent<AHelpDialog>();
			dialog.SetText(msg);
			dialog.SetTitle(auxMsg);
			List<string> buttons = new List<string> { dismissText };
			List<UnityAction> delegates = new List<UnityAction> { () => { onButtonDelegate?.Invoke(0); } };
			if (!string.IsNullOrEmpty(pediaText))
			{
				buttons.Add(pediaText);
				delegates.Add(() => { onButtonDelegate?.Invoke(2); });
			}
			dialog.SetButtons(buttons);
			dialog.SetResultDelegates(delegates);
			return dialog;
		}

		static void OpenPreparedHelpDialog(AHelpDialog dialog, bool playSound)
		{
			dialog.ConfigureHelpUI();
			dialog.OpenDialog(null);
			if (playSound)
			{
				dialog.PlayOpenSound();
			}
		}

		/// <summary>
		/// The opening colour tag for a value's sign; suffix receives the closing tag.
		/// </summary>
		public static string GetColorTagsForValue(float value, out string suffix)
		{
			// Gains green, losses red, nothing uncoloured
			if (value > 0f)
			{
				suffix = "</color>";
				return "<color=#3CB043>";
			}
			if (value < 0f)
			{
				suffix = "</color>";
				return "<color=#D0312D>";
			}
			suffix = "";
			return "";
		}

		public static string GetAgeText(int turns)
		{
			string key = (turns == 1) ? "UI-AgeCountSingular" : "UI-AgeCountFormat";
			return string.Format(AStringTable.Instance.GetString(key), turns);
		}

		public static void GetRelationshipModifierText(StringBuilder sb, APlayer player, APlayer viewingPlayer)
		{
			if (player == null || viewingPlayer == null || player == viewingPlayer)
			{
				return;
			}
			// How the player regards the viewer, itemized by the player
			player.GetRelationshipValue(viewingPlayer.PlayerNum, sb);
		}

		public static string GetItemizedResourceTooltip(string resourceKey, string resourceName, AGameData gameData, APlayer player, bool showPerTurn, bool showTotal)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(resourceName);
			if (showTotal)
			{
				sb.AppendLine(string.Format("{0}: {1:0.#}", AStringTable.Instance.GetString("UI-Resource-Total"), gameData.GetFloatValue(resourceKey)));
			}
			if (showPerTurn && player != null)
			{
				float currentRes;
				float perTurn;
				player.EstimateFutureResourceAmount(resourceKey, 1, out currentRes, out perTurn);
				string suffix;
				string color = GetColorTagsForValue(perTurn, out suffix);
				sb.AppendLine(string.Format("{0}: {1}{2}{3:0.#}{4}", AStringTable.Instance.GetString("UI-Resource-PerTurn"), color, perTurn > 0f ? "+" : "", perTurn, suffix));
			}
			return sb.ToString();
		}

		/// <summary>
		/// The character to accept while typing a name (onValidateInput).
		/// </summary>
		public static char SanitizeNameInput(string text, char addedChar)
		{
			// Letters, digits, spaces and plain punctuation; no markup brackets or control characters
			if (char.IsLetterOrDigit(addedChar) || addedChar == ' ' || addedChar == '-' || addedChar == '\'' || addedChar == '.')
			{
				if (text != null && text.Length >= cMaxNameLength)
				{
					return '\0';
				}
				return addedChar;
			}
			return '\0';
		}

		public static string SanitizeNameText(string text)
		{
			if (text == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in text)
			{
				if (SanitizeNameInput(sb.ToString(), c) != '\0')
				{
					sb.Append(c);
				}
			}
			return sb.ToString().Trim();
		}
	}
}
