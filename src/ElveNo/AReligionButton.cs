using System;
using UnityEngine;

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
			CityLandscapeAndTilePopups
		}

		public AReligionInfo ReligionInfo;
		public EReligionButtonMode ButtonMode = EReligionButtonMode.CityLandscapeAndTilePopups;
		public float PercentOfPopulation;

		protected ReligionOverlayButtonDelegate ButtonDelegate;

		public void SetReligionButtonDelegate(ReligionOverlayButtonDelegate buttonDelegate)
		{
			ButtonDelegate = buttonDelegate;
		}

		public static void LoadPrefabs()
		{
			throw new NotImplementedException("unwritten: AReligionButton.LoadPrefabs");
		}

		public void SetReligion(AReligionOverlayButtonData data)
		{
			throw new NotImplementedException("unwritten: AReligionButton.SetReligion");
		}

		public void UpdateCityReligionVisData(AReligionOverlayButtonData data)
		{
			throw new NotImplementedException("unwritten: AReligionButton.UpdateCityReligionVisData");
		}

		public void SetSelected(bool selected)
		{
			throw new NotImplementedException("unwritten: AReligionButton.SetSelected");
		}

		public void AdvanceButtonMode()
		{
			throw new NotImplementedException("unwritten: AReligionButton.AdvanceButtonMode");
		}

		public void AddArrow(AReligionSource source, Material arrowMaterial, Vector3 targetPos)
		{
			throw new NotImplementedException("unwritten: AReligionButton.AddArrow");
		}

		public void DestroyArrows()
		{
			throw new NotImplementedException("unwritten: AReligionButton.DestroyArrows");
		}
	}
}
