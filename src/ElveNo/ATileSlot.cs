/*
 * Represents one worker slot on a tile. ATileSlot holds the worker type, the worker data string
 * and the slot modifier, and ATileSlotState copies these plus the slot index for saving (Capture)
 * and restoring (Apply). The owning AEntityTile is found lazily from the parent transform.
 * Deploying asks the tile's worker manager to accept the worker before SetWorker stores it.
 * Removing hands the worker back to the manager's pool and empties the slot. Both then have the
 * tile refresh its worker simulation and slots. UpdateSprite draws the worker icon, a tint for the
 * blocked or unworkable state, and the modifier overlay.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ElveNo
{
	// DO NOT ADD NEW STATE DATA WITHOUT UDATING ATileSlot.Capture() AND .Apply()
	[Serializable]
	public class ATileSlotState
	{
		public int SlotIndex;
	    public WorkerType WorkerSlot;
		public TileSlotModifier WorkerSlotModifier;
		public string WorkerData;
	}

	public class ATileSlot : MonoBehaviour, IWorldUsable
	{
		public static string cWorkerSlot = "WorkerSlot";
		/// <summary>
		/// negativeInfinity marks the cached local position as not yet read; GetLocalPosition fills
		/// it from the transform on first use.
		/// </summary>
		protected Vector3 LocalPosition = Vector3.negativeInfinity;

		public int SlotIndex;
	    protected WorkerType WorkerSlot;
		protected TileSlotModifier WorkerSlotModifier;
		protected string WorkerData;
		
		public bool SlotUsed;
		public AEntityTile Tile;
		public GameObject SlotModifier;
		
		protected SpriteRenderer WorkerSprite;

		public static int cSlotIndexConstruction = -100;

		private void Awake()
		{
			// just force a lazyinit
			GetLocalPosition();
		}

		/// <summary>
		/// Resolves the tile if needed and sets FakeHover on its location only while this slot's
		/// object is under the mouse; this method never clears the flag.
		/// </summary>
		public void SlotUpdate()
		{
			if (Tile == null)
			{
				Tile = transform.parent.GetComponent<AEntityTile>();
			}

			bool bMouseOver = false;
			if (AInputHandler.Instance.CurrentMouseoverObject == gameObject)
			{
				bMouseOver = true;
				GetLocation().FakeHover = bMouseOver;
			}
		}

		public AEntityTile GetTile()
		{
			if (Tile == null)
			{
				Tile = transform.parent.GetComponent<AEntityTile>();
			}
			return Tile;
		}

		public ALocation GetLocation()
		{
			AEntityTile tile = GetTile();
			if (tile == null)
			{
				return null;
			}
			return tile.CurrentLoc;
		}

		public void RemoveWorker()
		{
			if(WorkerSlot == WorkerType.WT_Empty)
			{
				ALogger.LogWarningFormat("ATileSlot.RemoveWorker attempted to remove an empty worker slot! {0}", SlotIndex);
			}

			AEntityTile tile = GetTile();
			// The worker is returned to the manager's pool before the slot is emptied. The tile
			// refresh runs last so that it sees the empty slot.
			tile.GetWorkerManager().AddWorkerToPool(WorkerSlot, WorkerData);
			SetWorker(WorkerType.WT_Empty, "", TileSlotModifier.TSM_Normal);
			
			tile.UpdateWorkerSim();
			tile.UpdateWorkerSlots(true, false);
		}
		
		public void SetWorker(WorkerType wt, string wd, TileSlotModifier tsm)
		{
			WorkerSlot = wt;
			WorkerData = wd;
			WorkerSlotModifier = tsm;
		}
		
		public void ApplyWorkerSlotModifier(TileSlotModifier tsm)
		{
			WorkerSlotModifier = tsm;

			AEntityTile tile = GetTile();
			tile.UpdateWorkerSlots(true, false);
		}
		
		/// <summary>
		/// Splits the text on '|' and keeps only the parts that Enum.TryParse accepts. Parts that
		/// fail are dropped without warning, so an empty or wholly unknown string gives an empty
		/// list.
		/// </summary>
		public static List<TileSlotModifier> ParseSlotModifierText(string tsmText)
		{
			List<TileSlotModifier> outList = new List<TileSlotModifier>();
			
			List<string> splitList = AGame.Split(tsmText, '|');
			
			foreach(string st in splitList)
			{
				TileSlotModifier tsm;
				if(Enum.TryParse(st, out tsm))
				{
					outList.Add(tsm);
				}
			}
			
			return outList;
		}
		
		public bool CanWork()
		{
			return true;
		}

		public bool IsWorked()
		{
			if(!CanWork())
			{
				return false;
			}

			if(WorkerSlot == WorkerType.WT_Empty)
			{
				return false;
			}

			return true;
		}
		
		public TileSlotModifier GetTileSlotModifier()
		{
			return WorkerSlotModifier;
		}
		
		public WorkerType GetWorkerType()
		{
			return WorkerSlot;
		}

		public string GetWorkerData()
		{
			return WorkerData;
		}

		private Sprite GetWorkerTypeSprite()
		{
			WorkerType wt = GetWorkerType();
			string wd = GetWorkerData();

			Sprite workerSprite = ASpriteManager.Instance.GetWorkerTypeSprite(wt, wd);
			return workerSprite;
		}

		private Color GetWorkableStateColor(bool isBlocked)
		{
			Color color = Color.white;

			if(isBlocked)
			{
				color = Color.red;
			}
			
			// Gray is checked after red, so an unworkable slot shows gray even when it is blocked.
			if(!CanWork())
			{
				color = Color.gray;
			}

			return color;
		}

		private void UpdateSlotModifier()
		{
			if (SlotModifier == null)
			{
				ALogger.LogWarningFormat("{0} does not have a Slot Modifier", gameObject.name);
				return;
			}

			TileSlotModifier tsm = GetTileSlotModifier();

			// A normal modifier has no overlay, so the modifier object is hidden and no sprite or
			// tooltip is set.
			if(tsm == TileSlotModifier.TSM_Normal)
			{
				SlotModifier.SetActive(false);
				return;
			}

			SlotModifier.SetActive(true);
			SlotModifier.GetComponent<SpriteRenderer>().sprite = ASpriteManager.Instance.GetSlotModifierSprite(tsm);
            // This reads the Tile field directly, so Tile must already have been resolved by
            // GetTile or SlotUpdate.
            SlotModifier.GetComponent<ATooltip>().RawText = Tile.GetWorkerManager().GetSlotModifierTooltip(tsm);
		}

		public void UpdateSprite(bool isBlocked)
		{
			if (WorkerSprite == null)
			{
				WorkerSprite = GetComponent<SpriteRenderer>();
			}

			WorkerSprite.sprite = GetWorkerTypeSprite();
			WorkerSprite.color = GetWorkableStateColor(isBlocked);
			UpdateSlotModifier();
		}

        public bool AttemptToRemoveWorker()
        {
            // Only slots with the normal modifier can be emptied this way; any other modifier
            // leaves the worker in place and returns false.
            if(WorkerSlotModifier == TileSlotModifier.TSM_Normal)
            {              
                // Type and data are read before RemoveWorker because it resets them to empty.
                WorkerType wt = GetWorkerType();
                string wd = GetWorkerData();

                RemoveWorker();

                // The removed worker becomes the manager's selected worker.
                Tile.GetWorkerManager().SetSelectedWorkerInfo(new WorkerInfo(wt, wd));
				return true;
            }
			return false;
        }

        public bool DeployWorker(WorkerInfo wi)
        {
			// The checks run in order: the tile must be workable, not blocked, and have a worker
			// manager. The slot is filled only if the manager then accepts the worker.
			if (!Tile.IsWorkable())
			{
				return false;
			}

			if (Tile.IsBlocked(false))
			{
				return false;
			}

			if (Tile.GetWorkerManager() == null)
			{
				if (Tile.CurrentLoc == null)
				{
					ALogger.LogWarning("DeployWorker on a Tile that has no location?");
				}
				else
				{
					ALogger.LogWarning(string.Format("Tile {0}, plr {1}, has no worker manager!", Tile.CurrentLoc.TileCoord, Tile.PlayerNum));
				}
				return false;
			}

            if (Tile.GetWorkerManager().DeployWorker(wi))
            {
                // A deployed worker always starts with the normal modifier, replacing any modifier
                // the slot had.
                SetWorker(wi.WorkerType, wi.WorkerData, TileSlotModifier.TSM_Normal);
                GetTile().UpdateWorkerSim();
                GetTile().UpdateWorkerSlots(true, false);
                return true;
            }
			return false;
        }

		public Vector3 GetLocalPosition()
		{
			// Compared approximately against the sentinel, so the transform is read only while the
			// cache still holds negative infinity.
			if(AMath.IsApproximatelyEqual(LocalPosition, Vector3.negativeInfinity))
			{
				LocalPosition = transform.localPosition;
			}
			return LocalPosition;
		}

		public void SetTransform()
		{
			Vector3 localPos = GetLocalPosition();
			if(localPos == Vector3.negativeInfinity)
			{
				return;
			}

			ALocation loc = GetLocation();

			// The slot is laid flat (90 degrees about X) and placed at the location's world
			// position plus its cached local offset.
			transform.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
			transform.position = loc.transform.position + localPos;
		}

		public void Capture(ATileSlotState tss)
		{
			tss.SlotIndex = SlotIndex;
			tss.WorkerSlot = WorkerSlot;
			tss.WorkerSlotModifier = WorkerSlotModifier;
			tss.WorkerData = WorkerData;
		}

		/// <summary>
		/// Apply only overwrites the fields; it calls no sprite or tile update, so the caller must
		/// refresh the display afterwards.
		/// </summary>
		public void Apply(ATileSlotState tss)
		{
			SlotIndex = tss.SlotIndex;
			WorkerSlot = tss.WorkerSlot;
			WorkerSlotModifier = tss.WorkerSlotModifier;
			WorkerData = tss.WorkerData;
		}

		public bool OnWorldClick(GameObject usedBy, int buttonNum)
		{
			return false;
		}
	}
}
