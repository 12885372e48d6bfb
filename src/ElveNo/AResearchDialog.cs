/*
 * Shows one player's research history as a horizontal strip: panels for past ages, a panel for the
 * present age, and links to the ages that can follow it. Opening the dialog lazily clears the
 * anchors, binds the player, rebuilds the panels and scrolls to the right end. Every instantiated
 * panel is tracked in AgePanels so that a rebuild can destroy it. Future ages are not created here
 * directly; PopulateFutureAges receives the present-age panel and adds the future links to it.
 * That method relies on CurrentAgeName and CurrentAgeCard, which SetPlayer and
 * CreateContentForPlayer set beforehand.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
  public class AResearchDialog : ADialogBase
  {
    /// <summary>
    /// Static, so it is shared by every instance; ToggleTechUnlocksAlwaysVisible reads it but does
    /// not assign it.
    /// </summary>
    public static bool TechBenefitsStayVisible = false;

    [Header("Heading")]
    public Scrollbar HorizontalScrollbar;

    [Header("Past Ages")]
    public GameObject PastAgesAnchor;

    public GameObject PastMainlineAgePrefab;
    public GameObject PastVariantAgePrefab;
    public GameObject PastCrisisAgePrefab;
    public GameObject PastVictoryAgePrefab;

    [Header("Present Age")]
    public GameObject PresentAgeAnchor;

    public GameObject PresentMainlineAgePrefab;
    public GameObject PresentVariantAgePrefab;
    public GameObject PresentCrisisAgePrefab;
    public GameObject PresentVictoryAgePrefab;
    public GameObject PresentNightmareAgePrefab;

    [Header("Future Ages")]
    public GameObject FutureMainlineAgePrefab;

    public GameObject FutureVariantAgePrefab;
    public GameObject FutureCrisisAgePrefab;
    public GameObject FutureVictoryAgePrefab;
    public GameObject FutureNightmareAgePrefab;

    [Header("Tech Panels")]
    public GameObject AgeTechEntry;

    public GameObject TechBenefitEntry;

    [Header("Other")]
    public GameObject KnowledgeIncomeDisplay;
    public GameObject KnowledgeIncomePanel;

    /// <summary>
    /// Stays false if either anchor is missing, so every OpenDialog call retries setup and skips
    /// binding the player.
    /// </summary>
    private bool IsSetupAndValid = false;

    protected int CurrentAgeNumberZeroBased = 0;
    protected ACard CurrentAgeCard = null;
    protected string CurrentAgeName = "";

    /// <summary>
    /// Holds past, present and future panels alike; DestroyExistingContent empties it on each
    /// rebuild.
    /// </summary>
    private List<GameObject> AgePanels = new List<GameObject>();

    [HideInInspector]
    public APlayer ViewingPlayer = null;

    public static string cResearchDialogName = "ResearchDialog";
    public static string cResearchAmbientName = "Research";

    public override bool OpenDialog(GameObject target, float visualDelay = 0)
    {
      // Setup is lazy and runs once it succeeds; it must run before base.OpenDialog so the default
      // DialogName and AmbientOverride are in place.
      if (!IsSetupAndValid)
      {
        SetupAndValidate();
      }

      APlayer visualizedPlayer = target.GetComponent<APlayer>();
      if (visualizedPlayer == null)
      {
        visualizedPlayer = AGame.Instance.CurrPlayer;
      }

      APlayer currentlyVisualizedPlayer = AGame.Instance.GetVisualizedPlayer();

      // Refuses to open for any player other than the one currently visualized, and
      // base.OpenDialog is not called in that case.
      if (visualizedPlayer == null || visualizedPlayer != currentlyVisualizedPlayer)
      {
        return false;
      }

      bool result = base.OpenDialog(target, visualDelay);

      if (IsSetupAndValid)
      {
        SetPlayer(visualizedPlayer);
        ResetToRight();
      }

      return result;
    }

    protected void SetupAndValidate()
    {
      if (PresentAgeAnchor == null)
      {
        ALogger.LogWarning("Missing PresentAgeAnchor");
        return;
      }

      if (PastAgesAnchor == null)
      {
        ALogger.LogWarning("Missing PastAgesAnchor");
        return;
      }

      if (string.IsNullOrEmpty(DialogName))
      {
        DialogName = cResearchDialogName;
      }

      if (string.IsNullOrEmpty(AmbientOverride))
      {
        AmbientOverride = cResearchAmbientName;
      }

      // Clears placeholder children from the anchors. Unity's Destroy takes effect at the end of
      // the frame, so childCount does not shrink during the loop and indexing stays valid.
      for (int i = 0; i < PresentAgeAnchor.transform.childCount; i++)
      {
        Destroy(PresentAgeAnchor.transform.GetChild(i).gameObject);
      }

      for (int i = 0; i < PastAgesAnchor.transform.childCount; i++)
      {
        Destroy(PastAgesAnchor.transform.GetChild(i).gameObject);
      }

      IsSetupAndValid = true;
    }

    public void CloseResearchDialog()
    {
      CloseDialog();
    }

    protected void ResetToRight()
    {
      // The first canvas update lays out freshly created panels so that the scrollbar value
      // applies to their full width. The second update shows the new scroll position at once.
      Canvas.ForceUpdateCanvases();

      if (HorizontalScrollbar != null)
      {
        // A value of 1 scrolls to the right end, where the present and future ages sit.
        HorizontalScrollbar.value = 1.0f;
      }

      Canvas.ForceUpdateCanvases();
    }

    public void SetPlayer(APlayer forPlayer)
    {
      if (forPlayer == null)
      {
        ALogger.LogWarning("ResearchDialog does not have a valid Player");
        return;
      }

      ViewingPlayer = forPlayer;
      // The age index is stored before Refresh so that IsLockedIntoCrisis can compare against it.
      CurrentAgeNumberZeroBased = ViewingPlayer.GetAgeNumber(true);
      CurrentAgeCard = ATechManager.Instance.GetBaseTechFromChosenAge(CurrentAgeNumberZeroBased);

      Refresh();
    }

    public void Refresh()
    {
      APlayer visualizedPlayer = AGame.Instance.GetVisualizedPlayer();
      // Rebuilding is skipped if the visualized player has changed or the view is frozen, so
      // existing panels stay until a later call.
      if (visualizedPlayer == null || visualizedPlayer != ViewingPlayer)
      {
        return;
      }

      if (AGame.Instance.ViewFrozen)
      {
        return;
      }

      DestroyExistingContent();
      CreateContentForPlayer();
    }

    public void DestroyExistingContent()
    {
      foreach (GameObject go in AgePanels)
      {
        Destroy(go);
      }

      AgePanels.Clear();
    }

    public void CreateContentForPlayer()
    {
      List<string> chosenAges = ATechManager.Instance.GetChosenAges();
      int playerAge = ViewingPlayer.GetAgeNumber(true);
      
      AResearchPresentAge presentAgePanel = null;

      float KnowledgeIncome = ViewingPlayer.GetProjectedResource(APlayer.cResKnowledge);
      if (KnowledgeIncomeDisplay != null)
      {
        TextMeshProUGUI TMPText = KnowledgeIncomeDisplay.GetComponent<TextMeshProUGUI>();
        if (TMPText != null)
        {
          // The format keeps at most one decimal and drops a trailing zero: 12.34 becomes "12.3",
          // 5.0 becomes "5".
          TMPText.text = string.Format("{0:0.#}", KnowledgeIncome);
        }

        // The tooltip is only updated when KnowledgeIncomeDisplay is set, and KnowledgeIncomePanel
        // must then carry an ATooltip.
        ATooltip panelTooltip = KnowledgeIncomePanel.GetComponent<ATooltip>();
        string resName = "";
        AGameData gameData = ViewingPlayer.GetComponent<AGameData>();
        string tooltipText = AUIHelpers.GetItemizedResourceTooltip(APlayer.cResKnowledge, resName, gameData, ViewingPlayer, false, false);
        panelTooltip.RawText = tooltipText;
      }

      // Index i is the zero-based position in the chosen ages. For example, with ages [A, B, C, D]
      // and playerAge 1, A is drawn as past and B as present. The loop then stops at C, which
      // becomes the present panel's forced future age, and D is never shown.
      for (int i = 0; i < chosenAges.Count; i++)
      {
        string age = chosenAges[i];
        ADeck ageDeck = ATechManager.Instance.GetAgeDeckFromTechName(age);
        ACard baseAgeTech = ATechManager.Instance.GetBaseTechFromAgeDeck(ageDeck);

        if (playerAge > i)
        {
          GameObject pastAgeGo = Instantiate(GetPrefabForPastAge(baseAgeTech), PastAgesAnchor.transform);
          AResearchPresentAge pastAgePanel = pastAgeGo.GetComponent<AResearchPresentAge>();
          // Past ages reuse the AResearchPresentAge component; the true argument marks the panel
          // as a past age.
          pastAgePanel.InitializeToAge(this, ViewingPlayer, age, true);
          pastAgeGo.gameObject.SetActive(true);
          AgePanels.Add(pastAgeGo);
        }

        if (playerAge == i)
        {
          // Set before the present panel is initialized so that PopulateFutureAges can resolve
          // advances from this age.
          CurrentAgeName = age;
          GameObject presentAgeGo = Instantiate(GetPrefabForPresentAge(baseAgeTech), PresentAgeAnchor.transform);
          presentAgePanel = presentAgeGo.GetComponent<AResearchPresentAge>();
          presentAgePanel.InitializeToAge(this, ViewingPlayer, age, false);
          presentAgeGo.gameObject.SetActive(true);
          AgePanels.Add(presentAgeGo);
        }

        // Only the first chosen age after the present one is passed on. If the player is already
        // in the last chosen age, no forced future age is set.
        if (playerAge < i)
        {
          presentAgePanel.SetForcedFutureAge(age);
          return;
        }
      }
    }

    /// <summary>
    /// Updates existing panels in place without rebuilding them. Future panels may lack the
    /// component, so the check skips them.
    /// </summary>
    public void VisualStateRefresh()
    {
      foreach (GameObject go in AgePanels)
      {
        AResearchPresentAge presentAgePanel = go.GetComponent<AResearchPresentAge>();
        if (presentAgePanel)
        {
          presentAgePanel.Refresh();
        }
      }
    }

    public void PopulateFutureAges(AResearchPresentAge presentAge, string forcedFutureAge)
    {
      int playerAge = ViewingPlayer.GetAgeNumber(true);
      bool showingForcedAgeData = false;

      // A forced future age, which is an age already chosen beyond the present one, shows a single
      // link. This happens only if an advance tech from the current age to that age exists;
      // otherwise the method falls back to listing every possible advance.
      if (!string.IsNullOrEmpty(forcedFutureAge))
      {
        ACard AgeTechCard = ATechManager.Instance.GetBaseTechFromAge(forcedFutureAge);
        if (AgeTechCard != null)
        {
          ACard advanceTech = ATechManager.Instance.GetAdvanceTechFromAgeTech(CurrentAgeName, AgeTechCard);

          if (advanceTech != null)
          {
            AddFutureAgeLink(presentAge, advanceTech, null);
            showingForcedAgeData = true;
          }
        }
      }

      if (!showingForcedAgeData)
      {
        ACard currentAgeTech = ATechManager.Instance.GetBaseTechFromChosenAge(playerAge);
        List<ACard> possibleAdvances = ATechManager.Instance.GetPossibleAgesFrom(currentAgeTech);

        ACard lockedInCrisisCard = IsLockedIntoCrisis(possibleAdvances);

        // The calls are grouped by type in the order mainline, variant, crisis and victory, so
        // links are added in that sequence.
        AddAgesOfType(presentAge, possibleAdvances, AAgeType.AgeType_Default, true, lockedInCrisisCard);
        AddAgesOfType(presentAge, possibleAdvances, AAgeType.AgeType_Variant, false, lockedInCrisisCard);
        AddAgesOfType(presentAge, possibleAdvances, AAgeType.AgeType_Crisis, false, lockedInCrisisCard);
        AddAgesOfType(presentAge, possibleAdvances, AAgeType.AgeType_Victory, false, lockedInCrisisCard);
      }
    }

    /// <summary>
    /// Returns the first crisis advance that is currently playable for the viewing player, but only
    /// while the dialog shows the most recently chosen age. It returns null otherwise, including
    /// when the list is empty.
    /// </summary>
    protected ACard IsLockedIntoCrisis(List<ACard> possibleAdvances)
    {
      ACard lockedIntoCard = null;

      foreach (ACard card in possibleAdvances)
      {
        AAgeType ageType = GetAgeTypeFromAgeAdvanceCard(card);

        if (ageType == AAgeType.AgeType_Crisis)
        {
          // Must provide a null target and null source to let us know we are asking for the card playable state only
          CanPlayResult result = card.CanPlay(null, true, null, true, ViewingPlayer, false, false);

          if (ATechManager.Instance.GetLatestChosenAgeNumber() == CurrentAgeNumberZeroBased && result == CanPlayResult.CPR_CanPlay)
          {
            lockedIntoCard = card;
            break;
          }
        }
      }

      return lockedIntoCard;
    }

    protected void AddAgesOfType(AResearchPresentAge presentAge, List<ACard> possibleAdvances, AAgeType ageType, bool orIsDefaultAge, ACard lockedInCrisisCard)
    {
      foreach (ACard card in possibleAdvances)
      {
        AAgeType curAgeType = GetAgeTypeFromAgeAdvanceCard(card);
        
        if (curAgeType == ageType)
        {
          AddFutureAgeLink(presentAge, card, lockedInCrisisCard);
        }
      }
    }

    protected void AddFutureAgeLink(AResearchPresentAge presentAge, ACard ageAdvance, ACard lockedInCrisisCard)
    {
      bool canResearch;
      // Advances that fail validation get no panel; canResearch is passed on to the panel to show
      // whether the advance can be researched now.
      if (ATechManager.Instance.ValidateTech(ageAdvance, out canResearch))
      {
        AAgeType ageType;
        GameObject prefab = GetPrefabForFutureAdvanceAge(ageAdvance, out ageType);
        GameObject newGo = presentAge.AddFutureAgePanel(prefab, ageAdvance, CurrentAgeCard, canResearch, ageType, lockedInCrisisCard);
        // Only panels actually created are tracked for later destruction.
        if (newGo != null)
        {
          AgePanels.Add(newGo);
        }
      }
    }

    public static AAgeType GetAgeTypeFromBaseAgeCard(ACard baseAgeCard)
    {
      if (ATechManager.Instance == null)
      {
        ALogger.LogWarning("Asking for AgeType without ATechManager");
        return AAgeType.AgeType_Default;
      }

      AAgeType ageType = AAgeType.AgeType_Default;

      // Tags are checked in priority order: a card tagged both crisis and variant counts as
      // crisis, and a card with none of the three tags is a mainline age.
      if (ATechManager.Instance.DoesAgeBaseHaveTag(baseAgeCard, ATechManager.cCardTagAgeCrisis))
      {
        ageType = AAgeType.AgeType_Crisis;
      }
      else if (ATechManager.Instance.DoesAgeBaseHaveTag(baseAgeCard, ATechManager.cCardTagAgeVariant))
      {
        ageType = AAgeType.AgeType_Variant;
      }
      else if (ATechManager.Instance.DoesAgeBaseHaveTag(baseAgeCard, ATechManager.cCardTagAgeVictory))
      {
        ageType = AAgeType.AgeType_Victory;
      }

      return ageType;
    }

    public static AAgeType GetAgeTypeFromAgeAdvanceCard(ACard ageAdvanceCard)
    {
      // An advance card is classified by the age tech it leads to, not by its own tags.
      return GetAgeTypeFromBaseAgeCard(ATechManager.Instance.GetAgeTechFromAdvanceTech(ageAdvanceCard));
    }

    protected GameObject GetPrefabForPastAge(ACard pastBaseAgeCard)
    {
      AAgeType ageType = GetAgeTypeFromBaseAgeCard(pastBaseAgeCard);

      switch (ageType)
      {
        case AAgeType.AgeType_Default:
          return PastMainlineAgePrefab;

        case AAgeType.AgeType_Crisis:
          return PastCrisisAgePrefab;

        case AAgeType.AgeType_Variant:
          return PastVariantAgePrefab;

        case AAgeType.AgeType_Victory:
          return PastVictoryAgePrefab;
      }

      // The fallback after the switch only matters for age types not listed in it.
      return PastMainlineAgePrefab;
    }

    protected GameObject GetPrefabForPresentAge(ACard presentBaseAgeCard)
    {
      AAgeType ageType = GetAgeTypeFromBaseAgeCard(presentBaseAgeCard);

      // The alternate-presentation tag overrides the age type, so a tagged crisis age still uses
      // the nightmare prefab. Past ages have no such override.
      if (presentBaseAgeCard.HasTag(ACard.cCardTagUseAlternateAgePresentation))
      {
        return PresentNightmareAgePrefab;
      }

      switch (ageType)
      {
        case AAgeType.AgeType_Default:
          return PresentMainlineAgePrefab;

        case AAgeType.AgeType_Crisis:
          return PresentCrisisAgePrefab;

        case AAgeType.AgeType_Variant:
          return PresentVariantAgePrefab;

        case AAgeType.AgeType_Victory:
          return PresentVictoryAgePrefab;
      }

      return PresentMainlineAgePrefab;
    }

    protected GameObject GetPrefabForFutureAdvanceAge(ACard ageAdvanceCard, out AAgeType ageType)
    {
      ageType = GetAgeTypeFromAgeAdvanceCard(ageAdvanceCard);
      
      // The out ageType is assigned before this early return, so callers get the real type even
      // when the nightmare prefab is chosen.
      if (ageAdvanceCard.HasTag(ACard.cCardTagUseAlternateAgePresentation))
      {
        return FutureNightmareAgePrefab;
      }

      switch (ageType)
      {
        case AAgeType.AgeType_Default:
          return FutureMainlineAgePrefab;

        case AAgeType.AgeType_Crisis:
          return FutureCrisisAgePrefab;

        case AAgeType.AgeType_Variant:
          return FutureVariantAgePrefab;

        case AAgeType.AgeType_Victory:
          return FutureVictoryAgePrefab;
      }

      return FutureMainlineAgePrefab;
    }

    public void ForceResearch(ACard techToForceResearch, bool forceFullUpdate)
    {
      // Any forced research flags the game as cheated before the tech is granted.
      AGame.Instance.SetIsCheating();

      ViewingPlayer.SetResearched(techToForceResearch.ID);

      // A full update rebuilds this dialog's panels; otherwise all UI panels are refreshed through
      // AUIManager instead.
      if (forceFullUpdate)
      {
        Refresh();
      }
      else
      {
        AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
      }
    }

    public void ToggleTechUnlocksAlwaysVisible()
    {
      // Stores the negation of the current static value as the option, then rebuilds the panels
      // through Refresh.
      AOptionsManager.Instance.SetValue(AOptionsManager.cOptionTechBenefitsStayVisible, !TechBenefitsStayVisible, false);

      Refresh();
    }
  }
}
