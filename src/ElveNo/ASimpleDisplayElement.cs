/*
 * Component that fills one UI row from plain values: text in a main or alternate label, sprites
 * and visibility on up to five icon slots, and fill amounts on two meters. Each setter works on
 * its own fields. Icon indexes 0 to 4 map to Icon through Icon5, and any other index finds
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
Supports behavior for several display behaviors, all of them 
optional and with several cardinalities
* Text and Alt Text
* Icon Prefab with subdisplays:
* -- Text
* -- Color Substitution
* Action Button with optional text
*/

namespace ElveNo
{
    public class ASimpleDisplayElement : MonoBehaviour 
    {
        public GameObject Icon;
        public GameObject Icon2;                // managed by UI in our standard column arrangement
        public GameObject Icon3;
        public GameObject Icon4;
        public GameObject Icon5;
        public GameObject Label;
        public GameObject AltLabel;
        public GameObject AltLabelContainer;    // top-level container to manage general visibility
        public GameObject ButtonRedirector;
        public GameObject FillMeter;
        public GameObject FillMeterAlt;
        public GameObject SpecialFX;

        /// <summary>
        /// Indexes outside 0 to 4 and unassigned icons return without a warning. A null sprite
        /// hides the icon instead of clearing it; any other sprite shows the icon and is assigned
        /// to it.
        /// </summary>
        public void SetIconSprite(Sprite s, int iconIndex = 0)
        {
            GameObject iconToUse = null;
            switch (iconIndex)
            {
                case 0: iconToUse = Icon; break;
                case 1: iconToUse = Icon2; break;
                case 2: iconToUse = Icon3; break;
                case 3: iconToUse = Icon4; break;
                case 4: iconToUse = Icon5; break;
            }
            if (iconToUse == null)
            {
                return;
            }

            Image icon = iconToUse.GetComponent<Image>();
            if (icon == null)
            {
                ALogger.LogWarning(string.Format("Simple display element has invalid icon index {0} {1}", iconIndex, s));
            }

            // if no sprite, just hierarchy-deactivate and leave
            if (s == null)
            {
                icon.gameObject.SetActive(false);
                return;
            }

            // use the parent to figure out if the element should be visible or not
            icon.gameObject.SetActive(true);

            icon.sprite = s;
        }

        /// <summary>
        /// Always targets icon 0. An unknown name logs a warning and leaves the current sprite and
        /// visibility unchanged, so this path never hides the icon.
        /// </summary>
        public void SetIconFromIconName(string iconName)
        {
            Sprite s = AGame.LoadIcon(iconName);

            if (s == null)
            {
                ALogger.LogWarning("Could not find sprite " + iconName + "!");
                return;
            }

            SetIconSprite(s);
        }

        /// <summary>
        /// Tints only the main Icon, never Icon2 to Icon5.
        /// </summary>
        public void SetIconSpriteColor(Color c)
        {
            Icon.GetComponent<Image>().color = c;
        }

        /// <summary>
        /// Uses the same index mapping as SetIconSprite and returns null for an unknown or
        /// unassigned slot, warning unless warnOnError is false.
        /// </summary>
        public GameObject GetIconByIndex(int iconIndex, bool warnOnError = true)
        {
            GameObject iconToUse = null;
            switch (iconIndex)
            {
                case 0: iconToUse = Icon; break;
                case 1: iconToUse = Icon2; break;
                case 2: iconToUse = Icon3; break;
                case 3: iconToUse = Icon4; break;
                case 4: iconToUse = Icon5; break;
            }
            if (iconToUse == null && warnOnError == true)
            {
                ALogger.LogWarning(string.Format("Simple display element has invalid icon index {0}", iconIndex));
            }
            return iconToUse;
        }
        
        public void SetIconVisibility(int iconIndex, bool v, string tooltipText = null, bool warnOnError = true)
        {
            GameObject iconToUse = GetIconByIndex(iconIndex, warnOnError);
            if (iconToUse != null)
            {
                iconToUse.SetActive(v);
                // A null tooltipText leaves any existing tooltip unchanged, while an empty string
                // still replaces it.
                if (tooltipText != null)
                {
                    ATooltip tt = iconToUse.GetComponent<ATooltip>();
                    if (tt != null)
                    {
                        tt.RawText = tooltipText;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a Label. After the text changes, any ATextSpacingOverride on this
        /// element's own GameObject, not on the Label, is applied again.
        /// </summary>
        public void SetText(string s)
        {
            if (Label == null) return;

            TextMeshProUGUI textOut = Label.GetComponent<TextMeshProUGUI>();
            textOut.text = s;

            ATextSpacingOverride differentialSpacing;
            if (TryGetComponent<ATextSpacingOverride>(out differentialSpacing))
            {
                if (differentialSpacing != null)
                    differentialSpacing.ApplyOverride();
            }
        }

        /// <summary>
        /// Same as SetText(string), but also sets the label colour.
        /// </summary>
        public void SetText(string s, Color c)
        {
            if (Label == null) return;

            TextMeshProUGUI textOut = Label.GetComponent<TextMeshProUGUI>();
            textOut.text = s;
            textOut.color = c;

            ATextSpacingOverride differentialSpacing;
            if (TryGetComponent<ATextSpacingOverride>(out differentialSpacing))
            {
                if(differentialSpacing != null)
                    differentialSpacing.ApplyOverride();
            }
        }

        /// <summary>
        /// Goes through SetText, so the spacing override is applied again here too.
        /// </summary>
        public void SetTextFromKey(string stringKey)
        {
            string s = AStringTable.Instance.GetString(stringKey);
            SetText(s);
        }

        public void SetAltLabelText(string s)
        {
            AltLabel.GetComponent<TextMeshProUGUI>().text = s;
        }

        public void SetAltLabelTextColor(Color c)
        {
            AltLabel.GetComponent<TextMeshProUGUI>().color = c;
        }

        public void ShowText(bool v)
        {
            if (Label != null)
            {
                Label.SetActive(v);
            }
        }

        /// <summary>
        /// Toggles the whole container, so everything grouped with the alternate label shows or
        /// hides with it.
        /// </summary>
        public void ShowAltLabelText(bool v)
        {
            if (AltLabelContainer != null)
            {
                AltLabelContainer.SetActive(v);
            }
        }

        /// <summary>
        /// isAltMeter picks FillMeterAlt over FillMeter. Unity's Image clamps fillAmount to the
        /// range 0 to 1, so 0.75 fills three quarters and 1.5 shows full.
        /// </summary>
        public virtual void SetFillMeterFrac(float v, bool isAltMeter = false, bool forceImmediate = false)
        {
            Image im = null;
            if (isAltMeter)
            {
                im = FillMeterAlt.GetComponent<Image>();
            }
            else
            {
                im = FillMeter.GetComponent<Image>();
            }
            if (im != null)
            {
                im.fillAmount = v;
            }
        }
                
    }
}
