using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The minimap panel: draws the map through AMinimap, marks tiles for redraw, and keeps the
	/// viewing player's filter settings.
	/// </summary>
	public class AMinimapPanel : MonoBehaviour
	{
		public static AMinimapPanel Instance;

		public void Awake()
		{
			Instance = this;
		}

		public void SetActive(bool v)
		{
			gameObject.SetActive(v);
		}

		public void UpdateInput()
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.UpdateInput");
		}

		public void SetMinimapTileAsDirty(ALocation loc)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.SetMinimapTileAsDirty");
		}

		public void SetMinimapTileAsDirty(ATileCoord tileCoord)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.SetMinimapTileAsDirty");
		}

		public void RequestFullUpdate()
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.RequestFullUpdate");
		}

		public void SetInitialFilterSettings(APlayer player)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.SetInitialFilterSettings");
		}

		public void LoadFilterSettings(APlayer player)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.LoadFilterSettings");
		}

		public void ApplyFilterSettings(bool requestFullUpdate = true)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.ApplyFilterSettings");
		}

		public void ResetOverlaySettings(AMinimapFilterType filterType)
		{
			throw new NotImplementedException("unwritten: AMinimapPanel.ResetOverlaySettings");
		}
	}
}
