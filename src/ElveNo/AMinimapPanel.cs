using System;
using System.Collections.Generic;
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

		/// <summary>
		/// Game data key root of a player's minimap filter (on or off): "MinimapFilter-MFT_Army".
		/// </summary>
		public static string cFilterKeyRoot = "MinimapFilter-";
		public static readonly AMinimapFilterType[] cDefaultFilters = { AMinimapFilterType.MFT_Army, AMinimapFilterType.MFT_Border };

		/// <summary>
		/// The filters shown, the tiles to draw again and whether the whole map is.
		/// </summary>
		public HashSet<AMinimapFilterType> ActiveFilters = new HashSet<AMinimapFilterType>();
		public HashSet<ATileCoord> DirtyTiles = new HashSet<ATileCoord>();
		public bool NeedsFullUpdate;

		public void Awake()
		{
			Instance = this;
		}

		public void SetActive(bool v)
		{
			gameObject.SetActive(v);
		}

		/// <summary>
		/// Per frame (from AGame.Update): a click on the minimap turns the camera to that spot of
		/// the map.
		/// </summary>
		public void UpdateInput()
		{
			if (!gameObject.activeInHierarchy || !Input.GetKeyDown(KeyCode.Mouse0))
			{
				return;
			}
			RectTransform rt = GetComponent<RectTransform>();
			AMapController map = AMapController.Instance;
			if (rt == null || map == null || map.Width <= 0 || map.Height <= 0)
			{
				return;
			}
			if (!RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition))
			{
				return;
			}
			Vector3 local = rt.InverseTransformPoint(Input.mousePosition);
			Rect r = rt.rect;
			if (r.width <= 0f || r.height <= 0f)
			{
				return;
			}
			int x = Mathf.Clamp((int)((local.x - r.x) / r.width * map.Width), 0, map.Width - 1);
			int y = Mathf.Clamp((int)((local.y - r.y) / r.height * map.Height), 0, map.Height - 1);
			ALocation loc = map.GetLocation(new ATileCoord(x, y));
			if (loc != null)
			{
				AInputHandler.Instance.CameraLookAt(loc, AInputHandler.Instance.GetDefaultCameraInterpolationTime());
			}
		}

		public void SetMinimapTileAsDirty(ALocation loc)
		{
			if (loc != null)
			{
				DirtyTiles.Add(loc.TileCoord);
			}
		}

		public void SetMinimapTileAsDirty(ATileCoord tileCoord)
		{
			DirtyTiles.Add(tileCoord);
		}

		public void RequestFullUpdate()
		{
			// Every tile of the map is drawn again.
			NeedsFullUpdate = true;
			DirtyTiles.Clear();
		}

		public void SetInitialFilterSettings(APlayer player)
		{
			// A player who has no filter settings yet starts with the armies and borders shown.
			AGameData gd = player.GetComponent<AGameData>();
			bool hasAny = false;
			for (AMinimapFilterType filter = AMinimapFilterType.MFT_None + 1; filter < AMinimapFilterType.MFT_End; ++filter)
			{
				float val;
				if (gd.CheckForFloatValue(cFilterKeyRoot + filter, out val))
				{
					hasAny = true;
					break;
				}
			}
			if (!hasAny)
			{
				foreach (AMinimapFilterType filter in cDefaultFilters)
				{
					gd.SetBaseValueAsBool(cFilterKeyRoot + filter, true);
				}
			}
			LoadFilterSettings(player);
		}

		public void LoadFilterSettings(APlayer player)
		{
			// The filters shown are kept in the player's game data, so each player sees their own.
			ActiveFilters.Clear();
			if (player == null)
			{
				return;
			}
			AGameData gd = player.GetComponent<AGameData>();
			for (AMinimapFilterType filter = AMinimapFilterType.MFT_None + 1; filter < AMinimapFilterType.MFT_End; ++filter)
			{
				float val;
				if (gd.CheckForFloatValue(cFilterKeyRoot + filter, out val) && val > 0f)
				{
					ActiveFilters.Add(filter);
				}
			}
			ApplyFilterSettings();
		}

		public void ApplyFilterSettings(bool requestFullUpdate = true)
		{
			if (requestFullUpdate)
			{
				RequestFullUpdate();
			}
		}

		public void ResetOverlaySettings(AMinimapFilterType filterType)
		{
			// An overlay filter is turned off for the viewing player.
			ActiveFilters.Remove(filterType);
			APlayer player = AGame.Instance != null ? AGame.Instance.GetVisualizedPlayer() : null;
			if (player != null)
			{
				player.GetComponent<AGameData>().SetBaseValueAsBool(cFilterKeyRoot + filterType, false);
			}
			ApplyFilterSettings();
		}
	}
}
