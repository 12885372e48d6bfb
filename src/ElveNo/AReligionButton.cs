/*
 * One religion's button in the overlay. SetReligion fills the icon, tint, name and numbers, while
 * UpdateCityReligionVisData refreshes only the numbers and keeps the data. Clicks go to whatever
 * delegate was set last. Arrows made by AddArrow belong to the button until SetSelected(false) or
 * DestroyArrows removes them. They use a prefab shared by all buttons and loaded once by
 * LoadPrefabs, or an empty object if it was never loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// A religion's button in the religion overlay: shows its share of a city's population and,
	/// when active, the religion on tiles or its spread arrows.
	/// </summary>
	public class AReligionButton : MonoBehaviour
	{
		/// <summary>
		/// What the active button shows on the map.
		/// </summary>
		public enum EReligionButtonMode
		{
			CityLandscapeAndTilePopups,
			SpreadArrows
		}

		// Resources path of the arrow shown for each religion source
		public static string cArrowPrefabPath = "UI/ReligionArrow";
		/// <summary>
		/// Shared by every button; null until LoadPrefabs succeeds.
		/// </summary>
		protected static GameObject ArrowPrefab;

		public AReligionInfo ReligionInfo;
		public EReligionButtonMode ButtonMode = EReligionButtonMode.CityLandscapeAndTilePopups;
		public float PercentOfPopulation;
		public GameObject NameText;
		public GameObject PercentText;
		public GameObject IconImage;
		public GameObject SelectedFrame;

		protected ReligionOverlayButtonDelegate ButtonDelegate;
		protected AReligionOverlayButtonData Data;
		protected bool IsSelected = false;
		protected List<GameObject> Arrows = new List<GameObject>();

		public void SetReligionButtonDelegate(ReligionOverlayButtonDelegate buttonDelegate)
		{
			ButtonDelegate = buttonDelegate;
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				// The handler reads ButtonDelegate at click time, so a later delegate change takes
				// effect without rewiring. Removing listeners first stops repeated calls from
				// stacking.
				button.onClick.AddListener(() =>
				{
					if (ButtonDelegate != null)
					{
						ButtonDelegate(this);
					}
				});
			}
		}

		public static void LoadPrefabs()
		{
			if (ArrowPrefab == null)
			{
				ArrowPrefab = Resources.Load(cArrowPrefabPath) as GameObject;
			}
		}

		public void SetReligion(AReligionOverlayButtonData data)
		{
			ReligionInfo = data.Info;
			if (IconImage != null && data.Info != null)
			{
				Image image = IconImage.GetComponent<Image>();
				if (image != null)
				{
					image.sprite = data.Info.LoadSprite();
					image.color = data.BaseColor;
				}
			}
			AUIHelpers.SetUIText(NameText, data.Info != null ? data.Info.DisplayName : "");
			UpdateCityReligionVisData(data);
		}

		public void UpdateCityReligionVisData(AReligionOverlayButtonData data)
		{
			Data = data;
			PercentOfPopulation = data.PctOfPopulation;
			// Fractions become whole percents: PctOfPopulation 0.456 and PctChangePerTurn 0.034
			// show "46% (+3%)" followed by the followers. A negative change carries its own minus
			// sign, and zero shows "+0%".
			string change = (data.PctChangePerTurn >= 0f ? "+" : "") + Mathf.RoundToInt(data.PctChangePerTurn * 100f) + "%";
			AUIHelpers.SetUIText(PercentText, string.Format("{0}% ({1}) {2}", Mathf.RoundToInt(data.PctOfPopulation * 100f), change, data.Followers));
		}

		public void SetSelected(bool selected)
		{
			IsSelected = selected;
			if (SelectedFrame != null)
			{
				SelectedFrame.SetActive(selected);
			}
			if (!selected)
			{
				DestroyArrows();
			}
		}

		public void AdvanceButtonMode()
		{
			int count = Enum.GetValues(typeof(EReligionButtonMode)).Length;
			// Steps to the next mode and wraps at the end, so with two modes each call toggles
			// between them.
			ButtonMode = (EReligionButtonMode)(((int)ButtonMode + 1) % count);
		}

		/// <summary>
		/// An arrow from a religion source to the city, scaled by the source's pressure.
		/// </summary>
		public void AddArrow(AReligionSource source, Material arrowMaterial, Vector3 targetPos)
		{
			if (source == null)
			{
				return;
			}
			Vector3 fromPos = AMapController.Instance.GetWorldPos(source.FromCoord, false);
			GameObject arrow = (ArrowPrefab != null) ? Instantiate(ArrowPrefab) : new GameObject("ReligionArrow");
			// The arrow sits halfway between source and city, faces the city, and has its z scale
			// set to the distance between them.
			arrow.transform.position = (fromPos + targetPos) * 0.5f;
			Vector3 dir = targetPos - fromPos;
			// Rotation is skipped when source and target coincide, since there is no direction to
			// face.
			if (dir.sqrMagnitude > 0f)
			{
				arrow.transform.rotation = Quaternion.LookRotation(dir);
			}
			// Width is a tenth of the source's value, kept between 0.1 and 1: a value of 5 gives
			// 0.5, 0.3 gives 0.1, and 20 gives 1.
			float width = Mathf.Clamp(source.Value * 0.1f, 0.1f, 1f);
			arrow.transform.localScale = new Vector3(width, 1f, dir.magnitude);
			Renderer rend = arrow.GetComponent<Renderer>();
			if (rend != null && arrowMaterial != null)
			{
				rend.material = arrowMaterial;
			}
			Arrows.Add(arrow);
		}

		public void DestroyArrows()
		{
			foreach (GameObject arrow in Arrows)
			{
				// Arrows already destroyed elsewhere compare as null in Unity and are skipped.
				if (arrow != null)
				{
					Destroy(arrow);
				}
			}
			Arrows.Clear();
		}
	}
}
