/*
 * Loads the infopedia's topic entries from an XML text asset and answers the UI's questions about
 * them: which topics a category shows, their display names, related content and image or video
 * resource paths. Content codes of the form "TopicType|TopicID" join these together;
 * CreateContentCode builds them, ParseContentCode splits them, and lookups by ID go through
 * DataByTopic, which LoadData fills. Unit, building, improvement, government, specialization and
 * age topics are built from live game state, while other categories come from the XML entries and
 * are filtered by their tech or achievement locks. A second group of methods maps six exact
 * content codes to numbered glitches, checks game conditions, chosen ages and achievements for
 * them, and can set a victory power flag on reveal. Instance is assigned in Awake, so other code
 * can use the static reference only after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Video;

namespace ElveNo
{
	public class AInfopediaData : MonoBehaviour
	{
        // Singleton desing pattern.
        public static AInfopediaData Instance;

		/// <summary>
		/// Every deserialized entry in file order, duplicates included; GetTopics scans this list
		/// for the categories that are backed by XML.
		/// </summary>
		protected List<AInfopediaDataEntry> Data = new List<AInfopediaDataEntry>();

		/// <summary>
		/// Entries keyed by TopicID; when an ID repeats, only the first entry is kept here (see
		/// LoadData).
		/// </summary>
		protected Dictionary<string, AInfopediaDataEntry> DataByTopic = new Dictionary<string, AInfopediaDataEntry>();

		public TextAsset InfopediaXML;

		/// <summary>
		/// Built on the first call to GetMasterTopicCategories and then reused.
		/// </summary>
		protected List<AInfopediaTopicType> Topics;

		public void Awake()
		{
			// If more than one component wakes, Instance points to whichever woke last.
			Instance = this;
		}

		public void SafeSetup()
		{
			// Loads only while Data is empty, so repeated calls skip reparsing; an XML that yields
			// zero entries is parsed again on every call.
			if (Data.Count == 0)
			{
				LoadData();
			}
		}

        /// <summary>
        /// Replaces the contents of both collections with entries parsed from InfopediaXML.text,
        /// which must hold a serialized List of AInfopediaDataEntry.
        /// </summary>
        public void LoadData()
		{
			Data.Clear();
			DataByTopic.Clear();

            XmlSerializer deserializer = new XmlSerializer(typeof(List<AInfopediaDataEntry>));

            List<AInfopediaDataEntry> deserialized;

            // The asset text is turned into an in-memory stream for XmlSerializer, and the stream
            // is disposed once parsing ends.
            using ( Stream xmlStream = AGame.GenerateStreamFromString(InfopediaXML.text) )
            {
                deserialized = deserializer.Deserialize(xmlStream) as List<AInfopediaDataEntry>;
            }

            Data.Clear();

            for ( int I = 0; I < deserialized.Count; I++ )
            {
                Data.Add( deserialized[I] );

                string topicID = deserialized[I].TopicID;

                // Example: two entries with TopicID "ABC" both go into Data, but only the first is
                // added to DataByTopic and a warning is logged for the second.
                if ( DataByTopic.ContainsKey( topicID ) == true )
                {
                    ALogger.LogWarning("Duplicate infopedia content topic " + topicID + "!");
                }
                else
                {
                    DataByTopic.Add(topicID, deserialized[I]);
                }
            }
		}

		/// <summary>
		/// Returns null for an unknown ID instead of throwing; a null topicID makes the Dictionary
		/// lookup throw.
		/// </summary>
		public AInfopediaDataEntry GetEntryFromTopicID(string topicID)
		{
			if (DataByTopic.ContainsKey(topicID))
			{
				return DataByTopic[topicID];
			}
			return null;
		}

		public AInfopediaDataEntry GetEntryFromContentCode(string contentCode)
		{
			// The type half is discarded because DataByTopic is keyed by ID alone, so
			// "ITT_Misc|ABC" and "ITT_Unit|ABC" reach the same entry.
			ParseContentCode(contentCode, out string topicID, out AInfopediaTopicType _);
			return GetEntryFromTopicID(topicID);
		}

		public void ParseContentCode(string contentCode, out string topicID, out AInfopediaTopicType topicType)
		{
            // The left half must match an AInfopediaTopicType member name, which is what
            // CreateContentCode writes through ToString; the right half becomes topicID.
            AGame.Split(contentCode, '|', out string left, out string right);

            topicID = right;
			topicType = AInfopediaTopicType.ITT_Misc;
			Enum.TryParse(left, out topicType);
		}

		/// <summary>
		/// Inverse of ParseContentCode: ITT_Misc with "ABC" gives "ITT_Misc|ABC".
		/// </summary>
		public string CreateContentCode(AInfopediaTopicType topicType, string topicID)
		{
            return $"{topicType.ToString()}|{topicID}";
		}

		public List<AInfopediaTopicType> GetMasterTopicCategories()
		{
			if (Topics == null)
			{
				// The order added here is the order the categories are returned in.
				Topics = new List<AInfopediaTopicType>();
				Topics.Add(AInfopediaTopicType.ITT_Misc);
				Topics.Add(AInfopediaTopicType.ITT_Unit);
				Topics.Add(AInfopediaTopicType.ITT_Building);
				Topics.Add(AInfopediaTopicType.ITT_Improvement);
				Topics.Add(AInfopediaTopicType.ITT_Government);
				Topics.Add(AInfopediaTopicType.ITT_Specialization);
				Topics.Add(AInfopediaTopicType.ITT_Age);
			}

			return Topics;
		}

		/// <summary>
		/// Returns bare topic IDs, not content codes. Entity categories and ages always return from
		/// their own branches, government and specialization return early only when a visualized
		/// player exists, and every other case falls through to the XML scan at the end.
		/// </summary>
		public List<string> GetTopics(AInfopediaTopicType topicType)
		{
			SafeSetup();

			APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
			List<string> filteredTopics = new List<string>();

			// Remains empty for categories that are not entity types, which skips the entity
			// branch below.
			string entityType = "";

			switch (topicType)
			{
			case AInfopediaTopicType.ITT_Unit:
				entityType = AEntityCharacter.cTagUnit;
				break;

			case AInfopediaTopicType.ITT_Building:
				entityType = ACity.cTagCityBuilding;
				break;

			case AInfopediaTopicType.ITT_Improvement:
				entityType = AEntityTile.cTagTileImprovement;
				break;
			}

			if (!string.IsNullOrEmpty(entityType))
			{

				List<AEntityInfo> matchingEntities = AEntityInfoManager.Instance.GetAllWithTag(entityType);

				foreach (AEntityInfo entInfo in matchingEntities)
				{
					if ( AGame.Instance.GetEntityTypeDisplayName(entInfo.ID).StartsWith("BADKEY") == true ) continue;  // Don't show entities with a badkey string

                    // Only entity types the game reports as discovered are listed.
                    bool containsTopic = AGame.Instance.GetEntityDiscovery(entInfo.ID);
					if (!containsTopic)
					{
						continue;
					}
					
					filteredTopics.Add(entInfo.ID);
				}

				// Sorted by localized display name using culture-sensitive string comparison, not
				// by ID.
				filteredTopics.Sort( (string entA, string entB) =>
                {
                    string nameA = AGame.Instance.GetEntityTypeDisplayName(entA);
                    string nameB = AGame.Instance.GetEntityTypeDisplayName(entB);
                    return nameA.CompareTo(nameB);
                });

                return filteredTopics;
			}

			if (topicType == AInfopediaTopicType.ITT_Specialization || topicType == AInfopediaTopicType.ITT_Government)
			{
				// With no visualized player this branch is skipped and the category is read from
				// the XML entries below.
				if (visPlayer != null)
				{
					ADomainManager domMan = visPlayer.GetComponent<ADomainManager>();

					bool governmentSpecialized = false;
					if (topicType == AInfopediaTopicType.ITT_Government)
					{
						// True asks the domain manager for government specializations, false for
						// the other specializations.
						governmentSpecialized = true;
					}

					List<string> specName = domMan.GetAllKnownDomainSpecializations(governmentSpecialized);

					filteredTopics.AddRange(specName);

					filteredTopics.Sort( (string specA, string specB) =>
                    {
                        string nameA = AGame.Instance.GetDomainSpecializationDisplayName(specA);
                        string nameB = AGame.Instance.GetDomainSpecializationDisplayName(specB);
                        return nameA.CompareTo(nameB);
                    });

					return filteredTopics;
				}
			}

			if (topicType == AInfopediaTopicType.ITT_Age)
			{
				List<string> ageList = ATechManager.Instance.GetChosenAges();

				List<ACard> ageTechList = new List<ACard>();
				Dictionary<ACard, string> ageTechCardToAgeName = new Dictionary<ACard, string>();

                // Get the intro tech for each chosen age
				foreach ( string curAge in ageList )
				{
                    ACard ageIntroTech = ATechManager.Instance.GetBaseTechFromAge(curAge);
					ageTechList.Add(ageIntroTech);

					// Dictionary.Add throws if two chosen ages return the same intro tech card.
					ageTechCardToAgeName.Add(ageIntroTech, curAge);
				}

                // Sort in ascending age order
				ageTechList.Sort(delegate(ACard cA, ACard cB) {

                    // The age number is read from the card's age-tech tag; ties fall back to
                    // comparing card titles. Example: params 3 and 5 give -1, so the first card
                    // sorts earlier.
                    cA.CardTags.GetTagParamAsInt(ACard.cCardTagAgeTech, out int int0);

                     cB.CardTags.GetTagParamAsInt(ACard.cCardTagAgeTech, out int int1);

					if (int0 < int1)
					{
						return -1;
					}
					if (int0 > int1)
					{
						return 1;
					}

					string card0Name = cA.GetCardTitle();
					string card1Name = cB.GetCardTitle();
					return card0Name.CompareTo(card1Name);
				});

				foreach ( ACard curAgeCard in ageTechList )
				{
					string curAge = ageTechCardToAgeName[curAgeCard];

					// Each age adds two topics, the age ID and "<age>-UNLOCKS"; GetDisplayName
					// tells them apart by the "UNLOCKS" substring.
					string gameplayTopicID = curAge + "-UNLOCKS";

					filteredTopics.Add(curAge);
					filteredTopics.Add(gameplayTopicID);
				}

				return filteredTopics;
			}

			foreach (AInfopediaDataEntry entry in Data)
			{
				if (entry.TopicType == topicType)
				{
					bool hasRequirement = false;
					// A tech lock takes precedence: when both locks are set only the tech lock is
					// checked and the achievement lock is ignored.
					bool hasTechReq = !string.IsNullOrEmpty(entry.TechLock);

					if (string.IsNullOrEmpty(entry.AchievementLock) && !hasTechReq)
					{
						//no achievement lock or tech lock
						hasRequirement = true;
					}
					else if (hasTechReq)
					{
						hasRequirement = false;
						// Without a visualized player, tech-locked entries stay hidden.
						if (visPlayer != null)
						{
							// The lock is a comma-separated list and any one researched card
							// unlocks the entry. Example: "A,B" shows the entry if either A or B
							// is researched; names not found as definition cards are skipped.
							string[] array = AGame.Split(entry.TechLock, ',').ToArray();

							for (int i = 0; i < array.Length; i++)
							{
								string techCardName = array[i];
								ACard techCard = ADeckManager.Instance.FindCardAuto(techCardName, DeckZone.DZ_Definition);

								if (techCard != null && visPlayer.HasResearched(techCard))
								{
									hasRequirement = true;
									break;
								}
							}
						}
					}
					else
					{
						// Reached only when the entry has an achievement lock and no tech lock.
						AAchievementStatus achievement = AAchievementManager.Instance.GetStatus(entry.AchievementLock);

						if ( achievement.CompletedOnPlatform )
						{
							hasRequirement = true;
						}
					}

					if (hasRequirement)
					{
						filteredTopics.Add(entry.TopicID);
					}
				}
			}

			// Sorted by the localized title found under the same key pattern GetDisplayName uses
			// for misc topics.
			filteredTopics.Sort ( (string topicA, string topicB ) => {

                string titleA = AStringTable.Instance.GetString($"Info-Topic-{topicA}-Title");
                string titleB = AStringTable.Instance.GetString($"Info-Topic-{topicB}-Title");
                return titleA.CompareTo(titleB);
            });

			return filteredTopics;
		}

		/// <summary>
		/// Returns a new list so callers cannot change the entry's own list; unknown codes and
		/// missing or empty lists all give null, so callers test for null rather than for an empty
		/// list.
		/// </summary>
		public List<string> GetRelatedContent(string contentCode)
		{
			AInfopediaDataEntry entry = GetEntryFromContentCode(contentCode);

			if (entry == null)
			{
				return null;
			}

			if (entry.RelatedContent == null)
			{
				return null;
			}

			if (entry.RelatedContent.Count == 0)
			{
				return null;
			}

			List<string> tempList = new List<string>();
			tempList.AddRange(entry.RelatedContent);
			return tempList;
		}

		public string GetDisplayNameForContentCode(string contentCode)
		{
			ParseContentCode(contentCode, out string topicID, out AInfopediaTopicType topicType);

			return GetDisplayName(topicType, topicID);
		}

		/// <summary>
		/// Topic types not matched below give an empty string.
		/// </summary>
		public string GetDisplayName(AInfopediaTopicType topicType, string topicID)
		{
			string topicDisplayName = "";

			if (topicType == AInfopediaTopicType.ITT_Misc)
			{
                string key = $"Info-Topic-{topicID.ToString()}-Title";
				topicDisplayName = AStringTable.Instance.GetString(key);
			}
			else if (topicType == AInfopediaTopicType.ITT_Unit || topicType == AInfopediaTopicType.ITT_Building || topicType == AInfopediaTopicType.ITT_Improvement)
			{
				topicDisplayName = AGame.Instance.GetEntityTypeDisplayName(topicID);
			}
			else if (topicType == AInfopediaTopicType.ITT_Government || topicType == AInfopediaTopicType.ITT_Specialization)
			{
				topicDisplayName = AGame.Instance.GetDomainSpecializationDisplayName(topicID);
			}
			else if (topicType == AInfopediaTopicType.ITT_Age)
			{
				// Any ID containing "UNLOCKS" counts, which matches the "-UNLOCKS" suffix
				// GetTopics appends to age IDs.
				if (topicID.Contains("UNLOCKS"))
				{
					topicDisplayName = AStringTable.Instance.GetString("Info-Misc-Unlocks");
				}
				else
				{
					ACard ageTechCard = ATechManager.Instance.GetBaseTechFromAge(topicID);
					// Other age IDs are resolved through the age's base tech card and shown with
					// that card's title.
					topicDisplayName = ageTechCard.GetCardTitle();
				}
			}

			return topicDisplayName;
		}

		public bool IsEntityTopicType(AInfopediaTopicType topicType)
		{
			if (topicType == AInfopediaTopicType.ITT_Unit || topicType == AInfopediaTopicType.ITT_Building || topicType == AInfopediaTopicType.ITT_Improvement)
			{
				return true;
			}

			return false;
		}

		public bool IsDomainSpecializationTopicType(AInfopediaTopicType topicType)
		{
			if (topicType == AInfopediaTopicType.ITT_Specialization || topicType == AInfopediaTopicType.ITT_Government)
			{
				return true;
			}

			return false;
		}

		public bool GetUseSpecialText(string topicID)
		{
			AInfopediaDataEntry entry = GetEntryFromTopicID(topicID);

			if (entry == null)
			{
				return false;
			}

			return entry.UseSpecialText;
		}

		public Sprite GetTopicImage(string contentCode)
		{
			// Resources.Load returns null when nothing exists at the path, so callers get a null
			// sprite for topics without an image.
			return Resources.Load(GetTopicImagePath(contentCode), typeof(Sprite)) as Sprite;
		}

		public string GetTopicImagePath(string contentCode)
		{
			Instance.ParseContentCode(contentCode, out string topicID, out AInfopediaTopicType topicType);

            // Example: "ITT_Misc|ABC" gives "Misc/Infopedia/ITT_Misc/ABC-Image", since ToString
            // yields the full enum member name.
            string imagePath = $"Misc/Infopedia/{topicType.ToString()}/{topicID}-Image";
			return imagePath;
		}

        public VideoClip GetTopicVideo(string contentCode)
		{
			return Resources.Load<VideoClip>(GetTopicVideoPath(contentCode));
		}

		public string GetTopicVideoPath(string contentCode)
		{
			Instance.ParseContentCode(contentCode, out string topicID, out AInfopediaTopicType topicType);

            // Same layout as the image path with a "-Video" suffix.
            string imagePath = $"Misc/Infopedia/{topicType.ToString()}/{topicID}-Video";
			return imagePath;
		}

		/// <summary>
		/// With getRequirement the achievement for the previous glitch is returned, and glitch 1
		/// needs ACH_MAINLINE. Example: glitch 3 gives ACH_GLITCH_3, or ACH_GLITCH_2 as its
		/// requirement. Zero or negative IDs log a warning and give an empty string.
		/// </summary>
		public string GetGlitchAchievementFromID(int glitchID, bool getRequirement)
		{
			if (glitchID <= 0)
			{
                ALogger.LogWarning($"Invalid internal glitch ID {glitchID}");
				return "";
			}
			int achID = glitchID;
			if (getRequirement)
			{
				if (achID == 1)
				{
					return "ACH_MAINLINE";
				}
				else
				{
					achID = glitchID - 1;
				}
			}

            return $"ACH_GLITCH_{achID}";
		}

		/// <summary>
		/// Completed when the glitch's own achievement is done; Visible when the previous
		/// achievement is done and the glitch's ages check passes with the final age included;
		/// otherwise None.
		/// </summary>
		public GlitchState GetGlitchStateFromTopic(string contentCode)
		{
			int glitchID = GetGlitchID(contentCode);
			if (glitchID <= 0)
			{
				return GlitchState.GS_None;
			}

			string glitchAchievement = GetGlitchAchievementFromID(glitchID, false);
			AAchievementManager achMan = AAchievementManager.Instance.GetComponent<AAchievementManager>();
			if (achMan.GetStatus(glitchAchievement).CompletedOnPlatform)
			{
				return GlitchState.GS_Completed;
			}

			string resultsAchievement = GetGlitchAchievementFromID(glitchID, true);
			if (achMan.GetStatus(resultsAchievement).CompletedOnPlatform && GetIsGlitchVisible(glitchID, true))
			{
				return GlitchState.GS_Visible;
			}

			return GlitchState.GS_None;
		}

		public string GetGlitchTextFromTopic(string contentCode)
		{
			int glitchID = GetGlitchID(contentCode);
			if (glitchID <= 0)
			{
				return "";
			}

            // Glitch texts are stored Base64-encoded in the string table and decoded before use.
            string key = $"Misc-GlitchText-{glitchID.ToString()}";
			string glitchedText = AStringTable.Instance.GetString(key);
			glitchedText = DeobfuscateGlitchString(glitchedText);

			// Special case, required a player arg
			if (glitchID == 6)
			{
				string username = "";

				if (ASteamManager.Instance != null)
				{
					username = ASteamManager.Instance.GetUserName();
				}

				// The literal "<NULL>" is treated the same as an empty name.
				if (string.IsNullOrEmpty(username) || username.CompareTo("<NULL>") == 0)
				{
					// fallback if the username can't be read
					username = AStringTable.Instance.GetString("Misc-GlitchMissingName");
				}

                // Glitch 6 text is a format string whose placeholder receives the user name.
                return string.Format(glitchedText, username);
			}

			return glitchedText;
		}

		public int GetGlitchID(string contentCode)
		{
			int result = 0;

			// The whole content code, type and ID together, is Base64-encoded and compared against
			// six fixed encoded codes, so a match needs the exact case and the "|" separator.
			// Anything else, including a null code, returns 0.
			switch (ObfuscateGlitchString(contentCode))
			{
			case "SVRUX0FnZXxURUNIQUdFOS1CQVNF":
				return 1;
			case "SVRUX01pc2N8Q09OQ0VQVF9ORUVEU1NBTklUQVRJT04=":
				return 2;
			case "SVRUX0ltcHJvdmVtZW50fEJfVElMRUlNUF9BQkJFWV8y":
				return 3;
			case "SVRUX0ltcHJvdmVtZW50fEJfVElMRUlNUF9EQVRBQ0VOVEVS":
				return 4;
			case "SVRUX0J1aWxkaW5nfEJfQUlDT1JFRklSRVdBTEw=":
				return 5;
			case "SVRUX0J1aWxkaW5nfEJfSU5OT1ZBVElPTkNFTlRFUg==":
				return 6;
			default:
				return result;
			}
		}

		/// <summary>
		/// Order matters: the code must map to a glitch, the visualized player must meet its
		/// requirements, and only then is the reveal reported and glitch 6's side effect applied.
		/// Returns true only when the reveal was reported.
		/// </summary>
		public bool AttemptGlitchActivation(string contentCode)
		{
			int glitchID = GetGlitchID(contentCode);

			if (glitchID <= 0)
			{
				return false;
			}

			APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();

			if (!CheckGlitchRequirements(visPlayer, glitchID))
			{
				return false;
			}

			AAchievementManager.Instance.OnGlitchRevealed(glitchID);

			// Side effects of revealing a glitch
			if (glitchID == 6)
			{
                foreach (APlayer plr in AGame.Instance.Players)
				{
					if (plr.PlayerType == APlayerType.PT_Human)
					{
						GrantSecretVictoryPower(plr, glitchID);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns whether the player currently meets the in-game condition for the given glitch;
		/// unknown IDs give false.
		/// </summary>
		protected bool CheckGlitchRequirements(APlayer plr, int glitchID)
		{
			bool visible = false;

			switch(glitchID)
			{
			case 1:
				// Completing the mainline game is the requirement, mainline
				visible = true;
				break;

			case 2:
				// 8 Biologics in one city, Disaster
                foreach (ACity city in plr.GetAllCities())
				{
					if (city.GetBuildingCount("+Outbreak") >= 8)
					{
						visible = true;
						break;
					}
				}
				break;

			case 3:
				// 50%+ dominant religion, no unrest Information
				String religionType = plr.GetReligion();
				if (ACity.IsReligionReal(religionType))
				{
					plr.GetPopulationByReligion(religionType, true, out float domcount, out float totalCount);
					// Example: 60 of 100 population in the player's religion gives 0.6, which
					// passes; a zero total fails instead of dividing by zero. The player must also
					// not be at war and have no city with unrest above zero.
					if (totalCount != 0 && domcount / totalCount >= 0.5)
					{
						if (!plr.IsAtWar())
						{
							bool unrestCity = false;
							// Unrest city
							foreach (ACity city in plr.GetAllCities())
							{
								if (city.GetUnrestLevel() > 0)
								{
									unrestCity = true;
									break;
								}
							}

							visible = !unrestCity;
						}
					}
				}
				break;

			case 4:
				// Have 1 Wreck Salvagers on a node
				foreach (ACity city in plr.GetAllCities())
				{
					if (city.GetBuildingCount("B_TILEIMP_WRECKSALVAGERS") >= 1)
					{
						visible = true;
						break;
					}
				}
				break;

			case 5:
				// Have 3 ai cores across the whole civilization, AICore firewall
                var aiCoreCount = 0;
				// Counts are summed across all cities, so 1 core in one city and 2 in another
				// reach the threshold of 3.
				foreach (ACity city in plr.GetAllCities())
				{
					var coresInCity = city.GetBuildingCount("B_TILEIMP_AICORE");
					aiCoreCount += coresInCity;
				}
				if (aiCoreCount >= 3)
				{
					visible = true;
				}

				break;

			case 6:
				// Have at least 100 projected knowledge and culture.
				bool goodKnowledge = plr.GetProjectedResource(APlayer.cResKnowledge) >= 100.0f;
				bool goodCulture = plr.GetProjectedResource(APlayer.cResCulture) >= 100.0f;
				if (goodKnowledge && goodCulture)
				{
					visible = true;
				}

				break;

			default:
				break;
			}

			return visible;
		}

		/// <summary>
		/// Returns without effect in online or hotseat games. Otherwise the flag is set only when
		/// ACH_GLITCH_6 is completed and the ages check passes without the final age.
		/// </summary>
		public void GrantSecretVictoryPower(APlayer plr, int glitchID)
		{
			if (ANetworkManager.CheckIsOnline() || AGame.Instance.IsHotseatGame())
			{
				// Don't allow this in online or hotseat games.
				return;
			}

			if (AAchievementManager.Instance.GetStatus("ACH_GLITCH_6").CompletedOnPlatform && GetIsGlitchVisible(glitchID, false))
			{
				AGameData gameData = plr.GetComponent<AGameData>();

                string key = "CulturePowerUnlock-ProjectAtlasVictory";
				gameData.SetBaseValueAsBool(key, true);
			}
		}

		/// <summary>
		/// Decodes Base64 text as UTF-8; invalid input is logged and gives an empty string.
		/// </summary>
		public static string DeobfuscateGlitchString(string inputString)
		{
			string outputString = "";

			try
			{
                outputString = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(inputString));
			}
			catch (Exception ex)
			{
                ALogger.LogWarning(@"Exception thrown deobfuscating string, " + ex.ToString());
			}

			return outputString;
		}

		/// <summary>
		/// Encodes the UTF-8 bytes as Base64; a null input throws inside the try, is logged and
		/// gives an empty string.
		/// </summary>
		public static string ObfuscateGlitchString(string inputString)
		{
			string outputString = "";

			try
			{
                outputString =  System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(inputString));
			}
			catch (Exception ex)
			{
                ALogger.LogWarning(@"Exception thrown obfuscating string, " + ex.ToString());
			}

			return outputString;
		}

		/// <summary>
		/// Returns false when the game, visualized player or tech manager is missing. Glitch 1 is
		/// always visible, while 2 to 6 depend on the chosen ages, and checkForFinalAge adds one
		/// more age to the lists passed for glitches 5 and 6.
		/// </summary>
		public bool GetIsGlitchVisible(int glitchIndex, bool checkForFinalAge)
		{
			// goes through each glitch and checks its age
			if (AGame.Instance == null)
			{
				return false;
			}

			APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
			ATechManager techMan = ATechManager.Instance;

			if (visPlayer == null || techMan == null)
			{
				return false;
			}

			switch (glitchIndex)
			{
			case 1:
				return true;
			case 2:
				return techMan.IsChosenAge(DeobfuscateGlitchString("VEVDSEFHRTRfQ1JJU0lTUExBR1VFLUJBU0U="));
			case 3:
				return techMan.IsChosenAge(DeobfuscateGlitchString("VEVDSEFHRTNfU1BJUklUVUFMSVNNLUJBU0U="));
			case 4:
				return techMan.IsChosenAge(DeobfuscateGlitchString("VEVDSEFHRTdfRU5JR01BLUJBU0U="));
			case 5:
				List<string> aiAges = new List<string>();
				aiAges.Add(DeobfuscateGlitchString("VEVDSEFHRTdfRU5JR01BLUJBU0U="));
				aiAges.Add(DeobfuscateGlitchString("VEVDSEFHRTVfQ1JJU0lTSU5UT0xFUkFOQ0UtQkFTRQ=="));
				aiAges.Add(DeobfuscateGlitchString("VEVDSEFHRThfQ1JJU0lTRFlTVE9QSUEtQkFTRQ=="));
				if (checkForFinalAge)
				{
					aiAges.Add(DeobfuscateGlitchString("VEVDSEFHRTEwX1ZJQ1RPUllST0dVRUFJLUJBU0U="));
				}
				return techMan.IsChosenAge(aiAges);
			case 6:
                List<string> ultAges = new List<string>();
				ultAges.Add(DeobfuscateGlitchString("VEVDSEFHRTRfTU9OVU1FTlRTLUJBU0U="));
				ultAges.Add(DeobfuscateGlitchString("VEVDSEFHRTZfQUxDSEVNWS1CQVNF"));
				ultAges.Add(DeobfuscateGlitchString("VEVDSEFHRThfVVRPUElBLUJBU0U="));
				if (checkForFinalAge)
				{
					ultAges.Add(DeobfuscateGlitchString("VEVDSEFHRTEwX1ZJQ1RPUllUUkFOU0NFTkRFTkNFLUJBU0U="));
				}
				return techMan.IsChosenAge(ultAges);
			default:
				return false;
			}
		}

		public AInfopediaData()
		{
		}
	}
}
