/*
 * Fills a header panel with the turn, the year and the current age. RefreshTurnText writes
 * localized labels plus the turn and year from the game singleton. RefreshAgeText shows the latest
 * chosen age's title and rebuilds one prefab instance per age rule, tracking them so that each
 * rebuild first destroys the previous set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace ElveNo {
public class ACommandColumnHeader : MonoBehaviour
{
    public GameObject TurnLabelText;
    public GameObject TurnNumberText;
    public GameObject YearLabelText;
    public GameObject YearText;
    public GameObject CurrentAgeNameText;
    public GameObject AgeRulePrefab;
    public GameObject AgeRuleContainer;

    
    
    // Instantiated AgeRuleEntries
    protected List<GameObject> AgeRuleEntries = new List<GameObject>();

    
    // Temporary holding list for getting/passing of age rule requests from ATechManager
    private List<string> TempAgeRuleIcons = new List<string>();
    /// <summary>
    /// Cleared and reused on each RefreshAgeText; icon i pairs with tooltip i, so both lists must
    /// end with equal counts.
    /// </summary>
    private List<string> TempAgeRuleTooltips = new List<string>();

    public void RefreshTurnText() {
        TurnLabelText.GetComponent<TextMeshProUGUI>().text = AStringTable.Instance.GetString("UI-TurnPanel-TurnLabel");
        TurnNumberText.GetComponent<TextMeshProUGUI>().text = AGame.Instance.TurnCount.ToString();
        YearLabelText.GetComponent<TextMeshProUGUI>().text = AStringTable.Instance.GetString("UI-TurnPanel-YearLabel");
        YearText.GetComponent<TextMeshProUGUI>().text = AGame.Instance.GetTurnCountDisplayText(0);
    }
    
    public void RefreshAgeText() {
        TextMeshProUGUI ageText = CurrentAgeNameText.GetComponent<TextMeshProUGUI>();
        
        // With no visualized player, or before turn 1, the age text and any existing rule entries
        // are left untouched.
        if (AGame.Instance.GetVisualizedPlayer() == null || AGame.Instance.TurnCount < 1) {
            return;
        }

        var latestChosenAge = ATechManager.Instance.GetLatestChosenAgeCard();
        string agedisplayname = ATechManager.Instance.GetAgeTitle(latestChosenAge);
        
        
        ageText.text = agedisplayname;
        // Old rule objects are destroyed before the lists are refilled, so repeated refreshes do
        // not stack duplicate entries.
        ClearAgeRules();
        TempAgeRuleIcons.Clear();
        TempAgeRuleTooltips.Clear();

        ATechManager.Instance.GetAgeRuleInfo(latestChosenAge, TempAgeRuleIcons, TempAgeRuleTooltips);
        // On a mismatch the old rules are already cleared, so no rules are shown and the container
        // keeps its previous active state.
        if (TempAgeRuleIcons.Count != TempAgeRuleTooltips.Count) {
            ALogger.LogWarning($"Age Rule mismatch, icons = {TempAgeRuleIcons.Count}, tooltips = {TempAgeRuleTooltips.Count}");
            return;
        }

        if (TempAgeRuleIcons.Count > 0) {
            AgeRuleContainer.SetActive(true);;
            for (int i = 0; i < TempAgeRuleIcons.Count; i++) {
                string ruleIconName = TempAgeRuleIcons[i];
                string ruleTooltipText = TempAgeRuleTooltips[i];
                CreateAgeRule(ruleIconName, ruleTooltipText);
            }
            
        }
        else {
            AgeRuleContainer.SetActive(false);
        }
        
    }

    protected void CreateAgeRule(string ruleIconName, string ruleTooltipText) {
        GameObject newInstance = Instantiate(AgeRulePrefab, AgeRuleContainer.transform);
        // The icon name "default" keeps the prefab's own icon instead of setting one by name.
        if (ruleIconName != "default") {
            newInstance.GetComponent<ASimpleDisplayElement>().SetIconFromIconName(ruleIconName);
        }
        newInstance.GetComponent<ATooltip>().RawText = ruleTooltipText;
        AgeRuleEntries.Add(newInstance);
    }

    protected void ClearAgeRules() {
        foreach (GameObject go in AgeRuleEntries) {
            Destroy(go);
        }
        AgeRuleEntries.Clear();
    }
    
}
}
