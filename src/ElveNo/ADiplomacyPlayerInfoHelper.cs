/*
 * Fills a player summary panel from an APlayer: name, nation, colour strip, flag, age, city count,
 * government and specialization icons, religion, and, relative to the visualized player, an
 * opinion number and a relationship icon. ShowPlayerInfo is the entry point. It calls
 * DoRelationshipValueHelper and DoRelationshipIconHelper only for players other than the
 * visualized one, and GetDiplomacyIcon looks up the relationship sprite in DipIconMap. Eliminated
 * players get grey name, nation and flag, a replacement name string, and most widgets hidden.
 */
namespace ElveNo
{

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;


	public class ADiplomacyPlayerInfoHelper : MonoBehaviour
	{

		public GameObject PlayerName;
		public GameObject NationName;
		
		public GameObject RegionCountLabel;
		public GameObject RegionCountText;
		public GameObject AgeText;

		public GameObject FlagDisplay;

		public GameObject SpecializationPanel;

		public GameObject ReligionContainer;
		public GameObject ReligionIcon;
		
		public GameObject GovernmentIcon;

		public GameObject DiplomaticRelationshipIcon;
		/// <summary>
		/// Scanned in order by GetDiplomacyIcon; the first entry whose DipRel matches wins.
		/// </summary>
		public List< ADiplomacyIconMapping > DipIconMap = new List<ADiplomacyIconMapping>();

		public List< GameObject > SpecializationIconSlots = new List<GameObject>();

		public GameObject OpinionValue;
		public Color OpinionNegativeColor;
		public Color OpinionPositiveColor;

		public GameObject PlayerColorStrip;

		/// <summary>
		/// Assigned to the flag image only in the eliminated branch.
		/// </summary>
		public Material GreyscaleMat;


		/// <summary>
		/// Linear search; returns null and logs a warning when no mapping matches.
		/// </summary>
		public Sprite GetDiplomacyIcon(DiplomaticRelationship dr)
		{
            foreach (ADiplomacyIconMapping item in DipIconMap)
            {
				if (dr == item.DipRel)
                {
					return item.Icon;
                }
            }

			ALogger.LogWarning(string.Format("Could not find diprel icon for {0}",dr));
			return null;
        }

		public void ShowPlayerInfo(APlayer plr)
		{
			PlayerName.GetComponent<TextMeshProUGUI>().text = plr.GetDisplayName();
			NationName.GetComponent<TextMeshProUGUI>().text = plr.GetNationName();


			if(PlayerColorStrip != null)
			{
				// Set before the elimination check, which overwrites it with grey for eliminated
				// players.
				Color playerColor = plr.GetPlayerColor(false);
				PlayerColorStrip.GetComponent<Image>().color = playerColor;

			}


			bool eliminated = plr.GetIsEliminated();
			if (eliminated)
			{
				// The display name is replaced by a localized "eliminated" string.
				PlayerName.GetComponent<TextMeshProUGUI>().text = AStringTable.Instance.GetString("UI-PlayerOverviewEntry-Eliminated");
				PlayerName.GetComponent<TextMeshProUGUI>().color = Color.grey;
				NationName.GetComponent<TextMeshProUGUI>().color = Color.grey;
				RegionCountLabel.SetActive(false);
				RegionCountText.SetActive(false);
				AgeText.SetActive(false);
				DiplomaticRelationshipIcon.SetActive(false);
				GovernmentIcon.SetActive(false);
				SpecializationPanel.SetActive(false);
				ReligionContainer.SetActive(false);

				if (OpinionValue != null)
				{
					OpinionValue.SetActive(false);
				}
				
				if(PlayerColorStrip != null)
				{
					PlayerColorStrip.GetComponent<Image>().color = Color.grey;
					
				}

				FlagDisplay.GetComponent<Image>().material = GreyscaleMat;
			}
			else
			{
				// Populate the data
				string ageName = plr.GetAge();
				string ageDisplayName = AGame.Instance.GetCardDisplayName(ageName);
				AgeText.GetComponent<TextMeshProUGUI>().text = ageDisplayName;
				
				string cityCount = plr.GetCityCount(false).ToString();
				RegionCountText.GetComponent<TextMeshProUGUI>().text = cityCount;


				int visualizedPlayerNum = AGame.Instance.GetVisualizedPlayerNum();

				if (OpinionValue != null)
				{
					// The opinion and relationship widgets are hidden when the panel shows the
					// visualized player itself.
					if (visualizedPlayerNum == plr.PlayerNum)
					{
						OpinionValue.SetActive(false);
					}
					else
					{
						OpinionValue.SetActive(true);
						DoRelationshipValueHelper(plr, visualizedPlayerNum);

						// The tooltip is filled only when this helper sits on the same object as
						// an APlayerOverviewEntry whose MainButton has an ATooltip.
						APlayerOverviewEntry overviewEntry = GetComponent<APlayerOverviewEntry>();
						if (overviewEntry != null)
						{
							ATooltip tt = overviewEntry.MainButton.GetComponent<ATooltip>();
							if (tt != null)
							{
								StringBuilder sb = new StringBuilder();
								AUIHelpers.GetRelationshipModifierText(sb, plr, AGame.Instance.GetVisualizedPlayer());
								tt.RawText = sb.ToString();
							}
						}
					}
				}


				if (DiplomaticRelationshipIcon != null)
				{
					if (visualizedPlayerNum == plr.PlayerNum)
					{
						DiplomaticRelationshipIcon.SetActive(false);
					}
					else
					{
						DoRelationshipIconHelper(plr, visualizedPlayerNum);
					}
				}
				
			}


			// Government and specialization handling runs for eliminated players too; the
			// government icon is updated even though it was hidden above.
			ADomainManager domMgr = plr.GetComponent<ADomainManager>();

			// Gov types
			List<string> chosenGovTypes = domMgr.GetChosenDomains(true);
			List<string> chosenSecTypes = domMgr.GetChosenDomains(false);

			// Only the first chosen government domain is shown.
			if (chosenGovTypes.Count >= 1)
			{
				string govType = chosenGovTypes[0];
				Sprite govIcon = domMgr.LoadDomainSpecializationSprite(govType, DomainSpriteType.DST_IconSmall);
				GovernmentIcon.GetComponent<Image>().sprite = govIcon;

				string govDispName = AGame.Instance.GetDomainSpecializationDisplayName(govType);
				GovernmentIcon.GetComponent<ATooltip>().RawText = govDispName;
			}

			// The panel is hidden when the player is eliminated or has no secondary domains.
			if (eliminated || chosenSecTypes.Count == 0)
			{
				SpecializationPanel.SetActive(false);
			}
			else
			{
				SpecializationPanel.SetActive(true);

				// Hide all
				{
					int jj;
					// All slots are hidden first, so icons from a previous player with more
					// specializations do not linger.
					for(jj = 0; jj < SpecializationIconSlots.Count; jj++)
					{
						SpecializationIconSlots[ jj ].SetActive(false);
					}
				}
				int specIconCur = 0;
				foreach (string chosenDomain in chosenSecTypes)
				{
					// Domains beyond the slot count are logged and skipped; with 3 slots and 4
					// domains, the fourth logs a warning for slot 3.
					if (specIconCur >= SpecializationIconSlots.Count)
					{
						ALogger.LogWarning(string.Format("Could not find spec icon slot {0}!", specIconCur));
						continue;
					}

					Sprite specIcon = domMgr.LoadDomainSpecializationSprite(chosenDomain, DomainSpriteType.DST_IconSmall);

					GameObject go = SpecializationIconSlots[ specIconCur ];
					go.SetActive(true);
					go.GetComponent<Image>().sprite = specIcon;

					string specDispName = AGame.Instance.GetDomainSpecializationDisplayName(chosenDomain);
					go.GetComponent<ATooltip>().RawText = specDispName;

					specIconCur++;
				}
			}



			FlagDisplay.GetComponent<Image>().sprite = plr.GetFlagSprite();

			string religion = plr.GetReligion();

			// The container is shown only for a religion that ACity.IsReligionReal accepts; the
			// info from GetReligionInfo is then used directly.
			if (ACity.IsReligionReal(religion))
			{
				ReligionContainer.SetActive(true);

				AReligionInfo rInfo;
				AGame.Instance.GetReligionInfo(religion, out rInfo);

				ReligionIcon.GetComponent<Image>().sprite = rInfo.LoadSprite();
				ReligionIcon.GetComponent<ATooltip>().RawText = rInfo.DisplayName;
				

			}
			else
			{
				ReligionContainer.SetActive(false);
			}
		}

		public void DoRelationshipValueHelper(APlayer plr, int toPlayerNum)
		{
			// Floors toward negative infinity, so -0.5 shows as -1 in the negative colour, and 0.9
			// shows as 0 in the positive colour; zero counts as positive.
			int opinion = Mathf.FloorToInt(plr.GetRelationshipValue(toPlayerNum));
			TextMeshProUGUI ovLabel = OpinionValue.GetComponent<TextMeshProUGUI>();

			ovLabel.text = opinion.ToString();
			Color c = OpinionPositiveColor;
			if (opinion < 0)
			{
				c = OpinionNegativeColor;
			}
			ovLabel.color = c;
		}

		public void DoRelationshipIconHelper(APlayer plr, int toPlayerNum)
		{
			// The relationship is read from plr toward toPlayerNum. If DipIconMap has no match,
			// the icon is shown with a null sprite after a warning.
			DiplomaticRelationship dr = plr.GetDiplomaticRelationship(toPlayerNum);

			DiplomaticRelationshipIcon.SetActive(true);
			Sprite drSprite = GetDiplomacyIcon(dr);

			string drText = AGame.Instance.GetDiplomaticRelationshipDisplayName(dr);
			DiplomaticRelationshipIcon.GetComponent<ATooltip>().RawText = drText;
			DiplomaticRelationshipIcon.GetComponent<Image>().sprite = drSprite;
		}
	}
}
