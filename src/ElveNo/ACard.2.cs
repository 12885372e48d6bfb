using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A card: definition (from the deck XML) and instance (in a deck zone). Its choices hold the
	/// requirements and effects; the prerequisites gate whether it can be played at all.
	/// </summary>
	[Serializable]
	public class ACard
	{
		public static string cCardTagAgeTech = "AgeTech";
		public static string cCardTagUseAlternateAgePresentation = "UseAlternateAgePresentation";
		public static string cCardTagCanUndo = "CanUndo";
		public static string cCardTagShowValidAttackTargets = "ShowValidAttackTargets";

		public string ID;
		public string Import;
		public string Subtype;
		public string CardSpriteName;
		public string FrameSpriteName;

		public ATagDict CardTags = new ATagDict();

		public CardEffectExecutionType ExecutionType;
		public List<ACardChoice> Choices = new List<ACardChoice>();
		public List<ACardRequirement> Prereqs = new List<ACardRequirement>();
		public List<string> LinkedCards = new List<string>();

		// Card this one was linked from
		public ACard LinkCardSource;

		public int Count = 1;
		public int Duration;
		public int InstanceID;
		public int Layer;

		public bool AllowDuplicates;
		public bool AutoExecute;
		public bool BurnAfterReading;
		public bool UseActionPoint;

		public int PlayLimit;
		public string PlayLimitTracker;
		public bool PlayLimitTrackerPerPlayer;

		public int UseCount;
		public bool RefreshUseCountEachTurn;
		public int RefreshUseCountValue;

		// Object the card is played from (e.g. the entity whose action menu holds it)
		[NonSerialized, System.Xml.Serialization.XmlIgnore]
		protected GameObject EntitySource;

		public ACard()
		{
		}

		/// <summary>
		/// Choices are deep copied (their effects hold resolved targets); prerequisites are shared.
		/// </summary>
		public ACard(ACard copyFrom)
		{
			ID = copyFrom.ID;
			Import = copyFrom.Import;
			Subtype = copyFrom.Subtype;
			CardSpriteName = copyFrom.CardSpriteName;
			FrameSpriteName = copyFrom.FrameSpriteName;
			CardTags = new ATagDict();
			CardTags.CopyFrom(copyFrom.CardTags);
			ExecutionType = copyFrom.ExecutionType;
			Choices = new List<ACardChoice>();
			foreach (ACardChoice choice in copyFrom.Choices)
			{
				Choices.Add(new ACardChoice(choice));
			}
			Prereqs = new List<ACardRequirement>(copyFrom.Prereqs);
			LinkedCards = new List<string>(copyFrom.LinkedCards);
			LinkCardSource = copyFrom.LinkCardSource;
			Count = copyFrom.Count;
			Duration = copyFrom.Duration;
			InstanceID = copyFrom.InstanceID;
			Layer = copyFrom.Layer;
			AllowDuplicates = copyFrom.AllowDuplicates;
			AutoExecute = copyFrom.AutoExecute;
			BurnAfterReading = copyFrom.BurnAfterReading;
			UseActionPoint = copyFrom.UseActionPoint;
			PlayLimit = copyFrom.PlayLimit;
			PlayLimitTracker = copyFrom.PlayLimitTracker;
			PlayLimitTrackerPerPlayer = copyFrom.PlayLimitTrackerPerPlayer;
			UseCount = copyFrom.UseCount;
			RefreshUseCountEachTurn = copyFrom.RefreshUseCountEachTurn;
			RefreshUseCountValue = copyFrom.RefreshUseCountValue;
		}

		#region Static helpers

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates), with rand or else UnityEngine.Random.
		/// </summary>
		public static void ShuffleList<T>(List<T> list, System.Random rand = null)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = rand != null ? rand.Next(i + 1) : UnityEngine.Random.Range(0, i + 1);
				T tmp = list[i];
				list[i] = list[j];
				list[j] = tmp;
			}
		}

		public static int GetTotalCount(List<ACard> cards)
		{
			int total = 0;
			foreach (ACard c in cards)
			{
				total += c.Count;
			}
			return total;
		}

		/// <summary>
		/// Splits a card ID at its first '-' (e.g. the domain part and the rest).
		/// </summary>
		public static void SplitID(string cardID, out string firstPart, out string restPart)
		{
			int idx = cardID.IndexOf('-');
			if (idx < 0)
			{
				firstPart = cardID;
				restPart = "";
				return;
			}
			firstPart = cardID.Substring(0, idx);
			restPart = cardID.Substring(idx + 1);
		}

		public static ACard FindFromText(string cardText)
		{
			ADeck fromDeck;
			return FindFromText(cardText, out fromDeck);
		}

		public static ACard FindFromText(string cardText, out ADeck fromDeck)
		{
			throw new NotImplementedException("unwritten: ACard.FindFromText");
		}

		public static string GetUniqueEntityBufferName(string bufferRoot, ACard fromCard, APlayer player)
		{
			throw new NotImplementedException("unwritten: ACard.GetUniqueEntityBufferName");
		}

		#endregion

		#region Accessors

		public bool HasTag(string tag)
		{
			return CardTags.HasTag(tag);
		}

		public bool IsSubtype(CardSubtype subtype)
		{
			return subtype == CardSubtype.CST_All || Subtype == subtype.ToString();
		}

		public bool HasAnyEffects(int choiceIndex)
		{
			if (choiceIndex < 0 || choiceIndex >= Choices.Count)
			{
				return false;
			}
			return Choices[choiceIndex].Effects.Count > 0;
		}

		public void SetEntitySource(GameObject source)
		{
			EntitySource = source;
		}

		public string GetCardTitle()
		{
			throw new NotImplementedException("unwritten: ACard.GetCardTitle");
		}

		public string GetChoiceTitle(int choiceIndex)
		{
			throw new NotImplementedException("unwritten: ACard.GetChoiceTitle");
		}

		public ADeck GetDeck(int playerNum)
		{
			throw new NotImplementedException("unwritten: ACard.GetDeck");
		}

		public int CheckCooldown(AEntity forEntity)
		{
			throw new NotImplementedException("unwritten: ACard.CheckCooldown");
		}

		#endregion

		#region Play

		public CanPlayResult CanPlay(AEntity effectExecutor, bool ignoreCosts, GameObject externalTargetObj = null, bool checkPrereqs = false, APlayer currPlayerOverride = null, bool ignoreUseCount = false, bool ignoreActionPoints = false)
		{
			throw new NotImplementedException("unwritten: ACard.CanPlay");
		}

		public void Play(AEntity effectExecutor = null, GameObject externalTargetObj = null, APlayer currPlayerOverride = null)
		{
			throw new NotImplementedException("unwritten: ACard.Play");
		}

		public void PlayPassive(AEntity effectExecutor, APlayer currPlayerOverride, bool playActive, bool fromTurnStart = false)
		{
			throw new NotImplementedException("unwritten: ACard.PlayPassive");
		}

		public void OptionChoice(int choiceIndex, AEntity effectExecutor)
		{
			throw new NotImplementedException("unwritten: ACard.OptionChoice");
		}

		#endregion

		#region Choices

		public int GetDefaultChoice(AEntity effectExecutor, APlayer currPlayerOverride, GameObject externalTargetObj)
		{
			throw new NotImplementedException("unwritten: ACard.GetDefaultChoice");
		}

		public List<int> GetValidChoices(AEntity effectExecutor, bool ignoreCosts, GameObject externalTargetObj, bool checkPrereqs, APlayer currPlayerOverride)
		{
			throw new NotImplementedException("unwritten: ACard.GetValidChoices");
		}

		public bool IsChoiceValid(int choiceIndex, AEntity effectExecutor, APlayer currPlayerOverride, GameObject externalTargetObj, bool checkPrereqs, bool ignoreCosts, bool tooltipOnly)
		{
			throw new NotImplementedException("unwritten: ACard.IsChoiceValid");
		}

		public string GetChoiceTooltip(int choiceIndex, RequirementDisplayLevel displayLevel = RequirementDisplayLevel.RDL_Full, AEntity effectExecutor = null, bool showHeader = false, APlayer currPlayerOverride = null, GameObject externalTargetObj = null, bool showCosts = true, ToolTipFormat format = ToolTipFormat.TTF_Normal, string prefix = "", bool showRequirements = true)
		{
			throw new NotImplementedException("unwritten: ACard.GetChoiceTooltip");
		}

		public string GetCombinedChoiceTooltip(AEntity effectExecutor, string prefix, APlayer currPlayerOverride, GameObject externalTargetObj, bool showCosts)
		{
			throw new NotImplementedException("unwritten: ACard.GetCombinedChoiceTooltip");
		}

		#endregion
	}
}
