using System;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows one stat of a tile (output and inputs) in the city panel's workable hex entries.
	/// </summary>
	public class ADataOverlay : MonoBehaviour
	{
		// The amount's text, and the panel showing what the stat consumes
		public TextMeshProUGUI AmountText;
		public GameObject InputsPanel;

		[HideInInspector] public string StatKey;
		[HideInInspector] public GameObject Target;
		// How many workers the amount is for (per worker when not set)
		[HideInInspector] public int Scale = 1;
		[HideInInspector] public float TotalAmount;

		public void SetStat(string statKey, GameObject target)
		{
			StatKey = statKey;
			Target = target;
		}

		/// <summary>
		/// The stat's value on the target, times the worker scale, shown as its amount.
		/// </summary>
		public void Init()
		{
			AGameData gd = (Target != null) ? Target.GetComponent<AGameData>() : null;
			float perWorker = (gd != null) ? gd.GetFloatValue(StatKey) : 0f;
			TotalAmount = perWorker * Scale;
			if (AmountText != null)
			{
				AmountText.text = string.Format("{0:0.#} {1}", TotalAmount, AGame.Instance.GetGameDataDisplayName(GetResourceID()));
			}
		}

		public int GetTotalAmount()
		{
			return Mathf.RoundToInt(TotalAmount);
		}

		public void ShowInputs(bool show)
		{
			if (InputsPanel != null)
			{
				InputsPanel.SetActive(show && !string.IsNullOrEmpty(GetInputStatKey()));
			}
		}

		public void SetCappedScale(int cap)
		{
			Scale = Math.Max(0, cap);
		}

		public void AddToManifest(AResourceManifest manifest)
		{
			string sourceID = null;
			AEntity ent = (Target != null) ? Target.GetComponent<AEntity>() : null;
			if (ent != null)
			{
				sourceID = ent.TypeID;
			}
			manifest.AddEntry(new AResourceEntry(GetResourceID(), TotalAmount, ResourceConversionType.RCT_Produced, sourceID));
		}

		/// <summary>
		/// What the stat consumes: the good named by a conversion stat ("WorkableConvertGoods-&lt;good&gt;");
		/// null for plain output.
		/// </summary>
		public string GetInputStatKey()
		{
			string root = AWorkerManager.cWorkableConvertGoods + "-";
			if (StatKey != null && StatKey.StartsWith(root))
			{
				return StatKey.Substring(root.Length);
			}
			return null;
		}

		// The resource or good a "<root>-<id>" stat is about (the key itself when it has no root)
		protected string GetResourceID()
		{
			if (string.IsNullOrEmpty(StatKey))
			{
				return "";
			}
			int dash = StatKey.IndexOf('-');
			return (dash >= 0) ? StatKey.Substring(dash + 1) : StatKey;
		}
	}
}
