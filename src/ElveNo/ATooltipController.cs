using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows the tooltip of the UI element or map object under the pointer; elements report the
	/// pointer entering and leaving them.
	/// </summary>
	public class ATooltipController : MonoBehaviour
	{
		/// <summary>
		/// How extra mouseover text combines with the tooltip text.
		/// </summary>
		public enum TooltipExtraTextPurpose
		{
			TETP_Replaces
		}

		public static ATooltipController Instance;

		/// <summary>
		/// The tooltip box and its text; the box is shown only while there is text to show.
		/// </summary>
		public GameObject TooltipPanel;
		public TMP_Text TooltipText;

		/// <summary>
		/// UI elements under the pointer with their priorities, in the order the pointer entered them.
		/// </summary>
		protected List<GameObject> HoveredObjects = new List<GameObject>();
		protected Dictionary<GameObject, int> HoveredPriorities = new Dictionary<GameObject, int>();

		/// <summary>
		/// The map object under the pointer and the extra text shown with it.
		/// </summary>
		protected GameObject MouseoverObject;
		protected string MouseoverExtraText = "";

		/// <summary>
		/// The text the tooltip shows now ("" for none).
		/// </summary>
		public string CurrentText { get; protected set; } = "";

		public void Awake()
		{
			Instance = this;
		}

		public static void ClearTooltips()
		{
			if (Instance == null)
			{
				return;
			}
			Instance.HoveredObjects.Clear();
			Instance.HoveredPriorities.Clear();
			Instance.MouseoverObject = null;
			Instance.MouseoverExtraText = "";
			Instance.Refresh();
		}

		public void PointerEntered(GameObject obj, int priority)
		{
			if (obj == null)
			{
				return;
			}
			HoveredObjects.Remove(obj);
			HoveredObjects.Add(obj);
			HoveredPriorities[obj] = priority;
			Refresh();
		}

		public void PointerExited(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			HoveredObjects.Remove(obj);
			HoveredPriorities.Remove(obj);
			Refresh();
		}

		/// <summary>
		/// The object under the pointer on the map (null for none) and extra text that replaces its
		/// tooltip text; UI elements under the pointer take precedence.
		/// </summary>
		public void SetMouseoverText(GameObject obj, Vector3 screenPos, Vector3 worldPos, string extraText, TooltipExtraTextPurpose purpose)
		{
			MouseoverObject = obj;
			MouseoverExtraText = extraText ?? "";
			Refresh();
		}

		/// <summary>
		/// Shows the text of the highest-priority hovered element (the latest entered among equals),
		/// else the map object's extra text or its own tooltip text.
		/// </summary>
		protected void Refresh()
		{
			HoveredObjects.RemoveAll(o => o == null);
			GameObject best = null;
			int bestPriority = int.MinValue;
			foreach (GameObject obj in HoveredObjects)
			{
				int priority = HoveredPriorities.ContainsKey(obj) ? HoveredPriorities[obj] : 0;
				if (priority >= bestPriority)
				{
					best = obj;
					bestPriority = priority;
				}
			}

			string text = "";
			if (best != null)
			{
				text = GetObjectText(best);
			}
			else if (!string.IsNullOrEmpty(MouseoverExtraText))
			{
				text = MouseoverExtraText;
			}
			else if (MouseoverObject != null)
			{
				text = GetObjectText(MouseoverObject);
			}

			CurrentText = text;
			if (TooltipText != null)
			{
				TooltipText.text = text;
			}
			if (TooltipPanel != null)
			{
				TooltipPanel.SetActive(!string.IsNullOrEmpty(text));
			}
		}

		protected static string GetObjectText(GameObject obj)
		{
			// The first of the object's tooltip sources that has text (a location's game data has
			// none unless the debug mouseover is on, its location lists the armies on it)
			foreach (IToolTipText source in obj.GetComponents<IToolTipText>())
			{
				string text;
				bool replaceDisplayName;
				Vector2 offset;
				if (source.GetToolTipText(out text, out replaceDisplayName, out offset))
				{
					return text ?? "";
				}
			}
			return "";
		}
	}
}
