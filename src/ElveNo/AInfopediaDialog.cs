/*
 * Shows one infopedia topic at a time, picked by content code, and keeps a back-navigation
 * history. SetContent resolves the code (falling back to the newest history entry or the first
 * misc topic), fills title, body and image, then has RefreshRelated rebuild the related-topic
 * buttons, each of which calls SetContent again with history on. GoBack drops the newest history
 * entry and shows the one before without adding it again.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The infopedia.
	/// </summary>
	public class AInfopediaDialog : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI BodyText;
		public Image TopicImage;
		// The related topics, one shortcut each (a button with a text)
		public GameObject RelatedContainer;
		public GameObject RelatedEntryPrefab;

		[HideInInspector] public string CurrentContentCode;
		protected List<string> History = new List<string>();
		protected List<GameObject> RelatedEntries = new List<GameObject>();

		/// <summary>
		/// Shows a topic ("type|topic"): its title, text, image and related topics. An empty code
		/// shows the last topic seen, or the first general topic. The data is loaded the first
		/// time the infopedia opens.
		/// </summary>
		public void SetContent(string contentCode, bool addToHistory)
		{
			AInfopediaData data = AInfopediaData.Instance;
			data.SafeSetup();
			if (string.IsNullOrEmpty(contentCode))
			{
				if (History.Count > 0)
				{
					contentCode = History[History.Count - 1];
					// Reshowing the newest entry must not push it again: history [A,B] with an
					// empty code shows B and stays [A,B].
					addToHistory = false;
				}
				else
				{
					List<string> topics = data.GetTopics(AInfopediaTopicType.ITT_Misc);
					if (topics.Count == 0)
					{
						// With no history and no misc topics the dialog keeps whatever it showed
						// before.
						return;
					}
					contentCode = data.CreateContentCode(AInfopediaTopicType.ITT_Misc, topics[0]);
				}
			}
			AInfopediaDataEntry entry = data.GetEntryFromContentCode(contentCode);
			if (entry == null)
			{
				ALogger.LogWarning("No infopedia entry for " + contentCode);
				return;
			}
			CurrentContentCode = contentCode;
			// A repeated click on the topic already newest in history adds nothing, so one GoBack
			// still leaves it.
			if (addToHistory && (History.Count == 0 || History[History.Count - 1] != contentCode))
			{
				History.Add(contentCode);
			}
			if (TitleText != null)
			{
				TitleText.text = data.GetDisplayNameForContentCode(contentCode);
			}
			if (BodyText != null)
			{
				// The body key is built as "Info-Topic-<TopicID>-Text", and its embedded links are
				// styled for a light background.
				string text = AStringTable.Instance.GetString("Info-Topic-" + entry.TopicID + "-Text");
				BodyText.text = ALinkManager.ReplaceEmbeddedLinks(text, ALinkContext.ALC_UILightBG);
			}
			if (TopicImage != null)
			{
				TopicImage.sprite = data.GetTopicImage(contentCode);
			}
			RefreshRelated(data.GetRelatedContent(contentCode));
		}

		/// <summary>
		/// Back to the topic shown before this one.
		/// </summary>
		public void GoBack()
		{
			if (History.Count < 2)
			{
				return;
			}
			History.RemoveAt(History.Count - 1);
			// History [A,B,C] becomes [A,B] and shows B; false keeps B from being pushed again.
			SetContent(History[History.Count - 1], false);
		}

		protected void RefreshRelated(List<string> related)
		{
			// Old buttons go first, even when the new list or prefab is missing, so stale topics
			// never linger.
			foreach (GameObject obj in RelatedEntries)
			{
				Destroy(obj);
			}
			RelatedEntries.Clear();
			if (related == null || RelatedContainer == null || RelatedEntryPrefab == null)
			{
				return;
			}
			for (int i = 0; i < related.Count; i++)
			{
				string code = related[i];
				GameObject obj = AUIHelpers.CreateUIPrefabFromObj(RelatedEntryPrefab, RelatedContainer, i, null, AInfopediaData.Instance.GetDisplayNameForContentCode(code));
				obj.name = code;
				AInfopediaShortcut shortcut = obj.GetComponent<AInfopediaShortcut>();
				if (shortcut == null)
				{
					// Every button gets a shortcut that carries its content code, even when the
					// prefab lacks one.
					shortcut = obj.AddComponent<AInfopediaShortcut>();
				}
				shortcut.InfopediaContentCode = code;
				Button button = obj.GetComponent<Button>();
				if (button != null)
				{
					// code is declared inside the loop, so each listener captures its own topic
					// rather than the last one.
					button.onClick.AddListener(() => SetContent(code, true));
				}
				RelatedEntries.Add(obj);
			}
		}
	}
}
