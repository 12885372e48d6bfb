/*
 * Dialog that shows a player's timeline of ages: the previous age, the displayed age, and every
 * age reachable from it. SetDisplayAge stores the age number and player, then Refresh rebuilds the
 * view. Refresh sets the headers and hides the past column at age 0. It destroys the last build's
 * future entries and arrows, then creates one entry per possible advance, each with a Vectrosity
 * arrow unless the entry is a default age. OpenDialog hides the main UI and wires the close button
 * once. CloseDialog removes the arrows and shows the main UI again. Clicking a future entry opens
 * that age's tech detail view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vectrosity;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ElveNo
{
	/** @ingroup UITimeline
		@brief UI that allows players to select the next age of technologies they would like to advance towards */
	public class ATimelineDialogPanel : ADialogBase
	{
		public AUILayoutHelper LayoutHelper = new AUILayoutHelper();

		public GameObject TimelineEntryPrefab;

		public GameObject PastAgeColumn;
		public GameObject PastAgeEntry;
		public GameObject PresentAgeEntry;
		public GameObject FutureAgesPanel;
		public GameObject PastAgeHeaderText;
		public GameObject CurrentAgeHeaderText;
		public GameObject NextAgeHeaderText;
		public GameObject CloseButton;

		public GameObject FutureAgeAnchor;
		public GameObject FutureAgeContainer;
		/// <summary>
		/// Future entries created by the last Refresh; the next Refresh destroys all of them before
		/// building new ones.
		/// </summary>
		private List<GameObject> FutureAgeEntries = new List<GameObject>();
		/// <summary>
		/// Arrow objects created by Refresh; ClearArrows destroys them on each Refresh and on
		/// close.
		/// </summary>
		private List<GameObject> ArrowLines = new List<GameObject>();

		public GameObject TimelineVector;
		public GameObject ArrowContainerPanel;

		/// <summary>
		/// Grid origin x and column/row spacing for future entries that are not default ages; see
		/// the worked example in Refresh.
		/// </summary>
		public float FuturePosX = -500;
		public float FutureSizeX = 400;
		public float FutureSizeY = 400;
		/// <summary>
		/// Alternating vertical offsets for the arrow end, so arrows to the upper and lower rows
		/// stop at different heights.
		/// </summary>
		public float ArrowAdjustY1 = 94;
		public float ArrowAdjustY2 = 144;

		/// <summary>
		/// Arrow start x, and a y offset added to the anchor's y to give the arrow's base line.
		/// </summary>
		public float LineStartX = 20;
		public float LineBaseY = 10;

		public void OnEntryButtonPressed(ATimelineEntry te)
		{
			ACard nextAgeTech = te.AgeTech;
			AUIManager.Instance.ShowTechDetailView(nextAgeTech, false);
		}

		/// <summary>
		/// Runs the base open first and returns its result. It does not call Refresh, so
		/// SetDisplayAge must be called to fill the panel.
		/// </summary>
		public override bool OpenDialog(GameObject target, float visualDelay = 0.0f)
		{
			bool opened = base.OpenDialog(target, visualDelay);
			AInputHandler.Instance.ClearSelection(true, true);
			AUIManager.Instance.SetMainUIVisibility(false);
			SafeSetup();
			return opened;
		}

		public override bool CloseDialog()
		{
			// Arrows are destroyed here, not only in Refresh, because they live under
			// ArrowContainerPanel.
			ClearArrows();
			bool closed = base.CloseDialog();
			AUIManager.Instance.SetMainUIVisibility(true);
			return closed;
		}

		/// <summary>
		/// Guards SafeSetup so the close listener is added once; without it each open would add
		/// another listener and fire CloseDialog repeatedly.
		/// </summary>
		private bool DoneSetup = false;

		/// <summary>
		/// Refresh reads both DisplayAgeNum and DisplayPlayer, so this is the call that sets them
		/// before rebuilding.
		/// </summary>
		public void SetDisplayAge(APlayer forPlayer, int ageNum)
		{
			DisplayAgeNum = ageNum;
			DisplayPlayer = forPlayer;
			Refresh();
		}

		/** Fill out provided ageEntry with data from the AgeTech card for the provided ageNum */
		private ACard SetupAgeCard(int ageNum, GameObject ageEntry, bool canSelect)
		{
			ACard ageTech = ATechManager.Instance.GetBaseTechFromChosenAge(ageNum);

			// Passes a null advance, so ATimelineEntry.SetAgeTech keeps the image white and sets
			// no button tooltip for past and present entries.
			ageEntry.GetComponent<ATimelineEntry>().SetAgeTech(ageTech, null);
			SetAgePanelTooltip(ageEntry, ageTech, canSelect);
			return ageTech;
		}

		public void SetAgePanelTooltip(GameObject ageEntry, ACard ageCard, bool canSelect)
		{
			// For a card with ID "Age2" the key is "Age2-TimelineTooltip".
			string locKey = string.Format("{0}-TimelineTooltip", ageCard.ID);
			ATooltip tt = ageEntry.GetComponent<ATooltip>();

			StringBuilder sb = new StringBuilder();
			{
				string str = AStringTable.Instance.GetString(locKey);
				sb.AppendLine(str);
			}

			// Past and present entries pass false; future entries pass true, so only they get the
			// activation hint line.
			if(canSelect)
			{
				string str = AStringTable.Instance.GetString("UI-Tooltip-AgeActivate");
				sb.AppendLine(str);
			}

			// ATooltip.GetToolTipText uses RawText only when LocKey is empty.
			tt.RawText = sb.ToString();
		}

		private void ClearArrows()
		{
			foreach (GameObject line in ArrowLines)
			{
				Destroy(line);
			}
			ArrowLines.Clear();
		}

		public void Refresh()
		{
			CurrentAgeHeaderText.GetComponent<TextMeshProUGUI>().text = ATechManager.GetAgeNumberDisplay(DisplayAgeNum);
			NextAgeHeaderText.GetComponent<TextMeshProUGUI>().text = ATechManager.GetAgeNumberDisplay(DisplayAgeNum + 1);

			// Compared with DisplayAgeNum below, to decide whether the player's chosen advance is
			// highlighted.
			int playerAgeNum = DisplayPlayer.GetAgeNumber(true);

			//Setup Past, Center and canSelect
			if (DisplayAgeNum > 0)
			{
				// Only shown when an earlier age exists; at age 0 the whole past column is hidden.
				PastAgeColumn.SetActive(true);
				PastAgeHeaderText.GetComponent<TextMeshProUGUI>().text = ATechManager.GetAgeNumberDisplay(DisplayAgeNum - 1);
				SetupAgeCard(DisplayAgeNum - 1, PastAgeEntry, false);
			}
			else 
			{
				PastAgeColumn.SetActive(false);
			}

			ACard ageTech = SetupAgeCard(DisplayAgeNum, PresentAgeEntry, false);

			/// setup future ages
			List<ACard> advanceTechs = ATechManager.Instance.GetPossibleAgesFrom(ageTech);
			// Filled in the same order as advanceTechs, so index i of both lists refers to the
			// same option.
			List<ACard> futureAges = new List<ACard>();

			foreach (ACard at in advanceTechs)
			{
				ACard ageTechFromAdvClick = ATechManager.Instance.GetAgeTechFromAdvanceTech(at);
				futureAges.Add(ageTechFromAdvClick);
			}

			foreach (GameObject fa in FutureAgeEntries)
			{
				Destroy(fa);
			}
			FutureAgeEntries.Clear();

			if (advanceTechs.Count != futureAges.Count)
			{
				ALogger.LogWarning(string.Format("advanceTechs {0} != futureAges {1}", advanceTechs.Count, futureAges.Count));
			}

			ClearArrows();

			ACard currentSelecedAdvance = null;
			// A selection is shown only when the player is at the displayed age; viewing any other
			// age shows every entry unselected.
			if(playerAgeNum == DisplayAgeNum)
			{
				currentSelecedAdvance = DisplayPlayer.GetSelectedAgeAdvance(DisplayAgeNum + 1);
			}

			// Counts only the entries that are not default ages. It picks each one's grid cell and
			// arrow offset.
			int numExisting = 0;
			for (int i = 0; i < futureAges.Count; ++i)
			{
				ACard futureTech =  futureAges[i];
				ACard advanceTech = advanceTechs[i];
				GameObject futureAgeObject = Instantiate(TimelineEntryPrefab);
				futureAgeObject.transform.SetParent(FutureAgeContainer.transform);
				// SetParent keeps world scale by default, so local scale is reset to 1 under the
				// container.
				futureAgeObject.transform.localScale = new Vector3(1, 1, 1);

				float futureEntryX = 0;
				float futureEntryY = 0;
				RectTransform futureAgeRect = FutureAgeAnchor.transform.GetComponent<RectTransform>();

				/// only 1 existing
				if(futureTech.CardTags.HasTag(ATechManager.cCardTagDefaultAge))
				{
					futureEntryX = futureAgeRect.anchoredPosition.x;
					futureEntryY = futureAgeRect.anchoredPosition.y;
				}
				else
				{
					// Integer division pairs entries into columns, and (n+1)%2 alternates rows.
					// With the defaults and FuturePosY 0: n=0 goes to (-500, anchorY+400), n=1 to
					// (-500, anchorY), and n=2 to (-100, anchorY+400).
					futureEntryX = FuturePosX + numExisting / 2 * FutureSizeX;
					futureEntryY =  futureAgeRect.anchoredPosition.y + FuturePosY + (numExisting + 1) % 2 * FutureSizeY;
				
					List<Vector3> arrowPoints = new List<Vector3>();
					{
						// get the difference in height from the current age node to the new loc
						float heightDiff = futureEntryY - futureAgeRect.anchoredPosition.y;
						// the following ifs are to space out the horozontal lines so its easier to follow the path for each option
						float arrowAdjustY = 0;
						// Even entries, which are in the upper row, use ArrowAdjustY1; odd entries
						// use ArrowAdjustY2.
						if (numExisting % 2 == 0)
						{
							arrowAdjustY = ArrowAdjustY1;
						}
						else 
						{
							arrowAdjustY = ArrowAdjustY2;
						}

						float arrowBaseY = LineBaseY + futureAgeRect.anchoredPosition.y;

						arrowPoints.Add(new Vector3(LineStartX, arrowBaseY, 0));
						arrowPoints.Add(new Vector3(futureEntryX * 0.33f, arrowBaseY, 0));
						arrowPoints.Add(new Vector3(futureEntryX * 0.66f, arrowBaseY, 0));
						arrowPoints.Add(new Vector3(futureEntryX, arrowBaseY + heightDiff * 0.2f, 0));

						arrowPoints.Add(new Vector3(futureEntryX, futureEntryY + arrowAdjustY * 1.75f, 0));
						arrowPoints.Add(new Vector3(futureEntryX, futureEntryY + arrowAdjustY * 1.25f, 0));

						// Of the listed points only the first and last are used. The arrow starts
						// at (LineStartX, arrowBaseY) and ends at the entry's x, arrowAdjustY*1.25
						// above the entry's y.
						Vector3 start = arrowPoints[0];
						Vector3 end = arrowPoints[arrowPoints.Count - 1];

						List<Vector2> point2s = new List<Vector2>();

						// MakeCurve with 20 segments writes segments+1 points, so the line needs
						// 21 slots.
						for (int k = 0; k < 21; k++)
						{
							point2s.Add(Vector3.zero);
						}

						GameObject newArrow = GameObject.Instantiate(TimelineVector, ArrowContainerPanel.transform);
						newArrow.SetActive(true);
						// Tracked so ClearArrows can destroy it on the next Refresh or on close.
						ArrowLines.Add(newArrow);

						VectorObject2D vectorObject2D = newArrow.GetComponent<VectorObject2D>();
						vectorObject2D.vectorLine.points2 = point2s;

						// These are the Bézier control points. The first lies on the base line, so
						// the curve leaves the start horizontally. The second shares the end's x,
						// so the curve arrives at the entry vertically.
						Vector3 point3Extended = new Vector3(futureEntryX, arrowBaseY, 0);
						Vector3 point4Extended = new Vector3(futureEntryX, end.y, 0);


						vectorObject2D.vectorLine.MakeCurve(start, point3Extended, end, point4Extended, 20);
						vectorObject2D.vectorLine.SetColor(ArrowColor);

						vectorObject2D.vectorLine.endCap = "Arrow";
						vectorObject2D.vectorLine.Draw();
					}
					// Incremented only for entries that are not default ages, so default ages
					// leave no gap in the grid.
					numExisting += 1;
				}

				futureAgeObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(futureEntryX, futureEntryY);
				ATimelineEntry timelineEntry = futureAgeObject.GetComponent<ATimelineEntry>();

				timelineEntry.SetAgeTech(futureTech, advanceTech);
				// timelineEntry is declared inside the loop, so each lambda captures its own
				// entry.
				timelineEntry.ButtonObj.GetComponent<Button>().onClick.AddListener(()=>OnEntryButtonPressed(timelineEntry));

				SetAgePanelTooltip(futureAgeObject, futureTech, true);

				// A reference comparison; null, when no selection applies, never matches a listed
				// advance.
				if(currentSelecedAdvance == advanceTech)
				{
					timelineEntry.SetSelected(true);
				}

				FutureAgeEntries.Add(futureAgeObject);
			}
		}


		/// <summary>
		/// Added to the y of every entry that is not a default age, shifting both rows together.
		/// </summary>
		public float FuturePosY = 0;
		public Color ArrowColor;
		private void SafeSetup()
		{
			if (DoneSetup)
				return;
			DoneSetup = true;

			CloseButton.GetComponent<Button>().onClick.AddListener(() => CloseDialog());
		}

		public int DisplayAgeNum;
		public APlayer DisplayPlayer;
	}
}
