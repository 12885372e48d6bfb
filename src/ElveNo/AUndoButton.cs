using static AConst;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.UI;
using UnityEngine;


namespace ElveNo
{
    /// <summary>
    /// Refreshes the undo button from the visualized player's undo manager. It always returns early
    /// for online and hotseat games, so it never shows or hides the button in those modes.
    /// </summary>
    public class AUndoButton : MonoBehaviour {
        public GameObject UndoActionImage; // if visible depends on element in editor
        public bool ShowActionImage; //if this is false, the button will only show the undo arrow (if action type is in lookup dictionary)
        public GameObject ButtonObj; // to be able to automate mouse over functionality, we need the button for tooltips to get updated

        public Sprite UndoMoveSprite;
        public Sprite UndoImprovementSprite;
        public Sprite UndoCombatSprite;
        public Dictionary<CommandType, Sprite> UndoActionSprites;

        public void Refresh() {
            // we don't want this in online games, undo is currently impossible
            if (ANetworkManager.CheckIsOnline()) {
                return;
            }

            // don't need this at all for hotseat, since visualized player will be forcibly reset to player whose turn it is when an action is made
            if (AGame.Instance.IsHotseatGame()) {
                return;
            }
            // Hidden first, so a refresh that finds no sprite leaves no stale image from an
            // earlier undo.
            UndoActionImage.SetActive(false);

            //this game object should only be active when we are visualized player
            APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
            if (visPlayer != null) {
                AUndoManager istd = visPlayer.GetComponent<AUndoManager>();
                if (istd != null && istd.CanPotentiallyUndo()) {
                    //first, setup the dictionary if necessary
                    if (UndoActionSprites == null) {
                        SetupActionSprites();
                    }
                    //next, find the sprite to use based on the undo action type
                    Sprite undoActionImageSprite = null;
                    CommandType undoCommandType = istd.GetUndoCommandType();
                    // TryGetValue leaves the sprite null when the command type has no entry, and
                    // only move, build improvement and combat have one.
                    UndoActionSprites.TryGetValue(undoCommandType, out undoActionImageSprite);
                    //if the primary entity type is not null, we want to see if there's anything about it we can display in the tooltip string. if there is, we'll want to make sure that is part of the string.
                    string tooltipPrimaryEntityTypeText = "";
                    string primaryEntityType = istd.GetUndoPrimaryEntityType();
                    AEntityInfo primaryEntityTypeInfo = null;
                    if(!string.IsNullOrEmpty(primaryEntityType)) {
                        primaryEntityTypeInfo = AEntityInfoManager.Instance.Get(primaryEntityType);
                    }
                    if(primaryEntityTypeInfo != null) {
                        // Only when the lookup gave no sprite: move types other than CT_MoveTo
                        // fall back to the unit's own display sprite and name.
                        if(undoActionImageSprite == null) {
           
                            if(undoCommandType == CommandType.CT_MoveTo || undoCommandType == CommandType.CT_SetMultiTurnMoveTarget || undoCommandType == CommandType.CT_MoveToAir) {
                                //see if we can get the sprite from the unit
                                int visType = AGame.Instance.GetVisualizedPlayerNum();
                                primaryEntityTypeInfo.GetDisplayInfo(visType, null, false, out undoActionImageSprite, out tooltipPrimaryEntityTypeText, out _);
                            }
                        } 

                        // For improvements the tooltip text is the display name, even when the
                        // lookup already gave a sprite.
                        if(undoCommandType == CommandType.CT_BuildImprovement) {
                            tooltipPrimaryEntityTypeText = primaryEntityTypeInfo.GetDisplayName(visPlayer);
                        }
                    }
                    //for moves we determine what to do, per above. since the sprite corresponds to unit type. conversely for improvements we get the string itself
                    if (undoActionImageSprite != null) {
                        if (ShowActionImage) {
                            UndoActionImage.SetActive(true);
                        }
                        UndoActionImage.GetComponent<Image>().sprite = undoActionImageSprite;
                    }
                    // The object is only activated here, when an undo is possible. Otherwise it
                    // keeps whatever active state it had.
                    gameObject.SetActive(true);

                    //now get a tooltip explaining what will be undone, and if that explanation string has a formatter in it, add the thing we generated
                    string fullUndoTooltipText = istd.GetUndoTooltip();
                    ATooltip theTip = GetComponent<ATooltip>();
                    //sometimes the actual button sent in will have a tip we want to use instead. So check for that.
                    if(ButtonObj != null) {
                        theTip = ButtonObj.GetComponent<ATooltip>();
                    }
                    if (theTip != null) {
                        // The undo tooltip may hold a {0} slot for the entity text. That text
                        // stays empty when nothing was found.
                        theTip.RawText = string.Format(fullUndoTooltipText, tooltipPrimaryEntityTypeText);
                    }
                }
            }
        }

        /// <summary>
        /// Called more than once, Add would throw on duplicate keys, so Refresh only calls it while
        /// the dictionary is null.
        /// </summary>
        void SetupActionSprites() {
            UndoActionSprites = new Dictionary<CommandType, Sprite>();
            UndoActionSprites.Add(CommandType.CT_MoveTo, UndoMoveSprite);
            UndoActionSprites.Add(CommandType.CT_BuildImprovement, UndoImprovementSprite);
            UndoActionSprites.Add(CommandType.CT_BeginCombat, UndoCombatSprite);
        }

    } //end class undo button
} //end namespace
