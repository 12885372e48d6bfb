using System;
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
			throw new NotImplementedException("unwritten: AUIHelpers.SetupButton");
		}

		public static GameObject CreateButton(GameObject parent, string prefabName, int index, int buttonType, AUILayoutHelper layoutHelper, CanPlayResult playResult, UnityAction onClick, Sprite image, string text, string tooltipText)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.CreateButton");
		}

		public static GameObject CreateUIPrefab(string prefabName, GameObject parent, int index, AUILayoutHelper layoutHelper, string text)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.CreateUIPrefab");
		}

		public static GameObject CreateUIPrefabFromObj(GameObject prefab, GameObject parent, int index, AUILayoutHelper layoutHelper, string text)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.CreateUIPrefabFromObj");
		}

		public static void OpenMessageDialog(string messageText, MessageDialogDelegate onButtonDelegate = null, string buttonText = "", float visualDelay = 0.0f)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.OpenMessageDialog");
		}

		public static AMessageDialog OpenInfoDialog(string messageText)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.OpenInfoDialog");
		}

		public static void DialogYorN(string questionText, UnityAction onYes, UnityAction onNo = null)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.DialogYorN");
		}

		public static void DialogTextEntry(string promptText, string defaultText, TextEntryDelegate onEntered)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.DialogTextEntry");
		}

		public static void OpenHelpDialog(string msg, string auxMsg, VideoClip helpVideo, bool playSound, MessageDialogDelegate onButtonDelegate, string dismissText, string pediaText)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.OpenHelpDialog");
		}

		public static void OpenHelpDialog(string msg, string auxMsg, Sprite helpSprite, bool playSound, MessageDialogDelegate onButtonDelegate, string dismissText, string pediaText)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.OpenHelpDialog");
		}

		/// <summary>
		/// The opening colour tag for a value's sign; suffix receives the closing tag.
		/// </summary>
		public static string GetColorTagsForValue(float value, out string suffix)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.GetColorTagsForValue");
		}

		public static string GetAgeText(int turns)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.GetAgeText");
		}

		public static void GetRelationshipModifierText(StringBuilder sb, APlayer player, APlayer viewingPlayer)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.GetRelationshipModifierText");
		}

		public static string GetItemizedResourceTooltip(string resourceKey, string resourceName, AGameData gameData, APlayer player, bool showPerTurn, bool showTotal)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.GetItemizedResourceTooltip");
		}

		/// <summary>
		/// The character to accept while typing a name (onValidateInput).
		/// </summary>
		public static char SanitizeNameInput(string text, char addedChar)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.SanitizeNameInput");
		}

		public static string SanitizeNameText(string text)
		{
			throw new NotImplementedException("unwritten: AUIHelpers.SanitizeNameText");
		}
	}
}
