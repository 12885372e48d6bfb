using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// Wraps either an input field or a dropdown child, in TMP or legacy UI form, behind one API.
    /// </summary>
    public class AEntryPanel : MonoBehaviour
    {
        public Vector2 Clamp;
        public bool UseClamp = false;
        public string DefaultVal = "";

        // dropdown menus will have options here
        public List<string> DropdownStrings;

        // both dropdown and inputfield should be filled with one of these
        public string RawText = "";
        public string LocKey = "";

        // use this if you want the field to only accept integers and want an easy way to convert the value
        public bool IntegerOnly = false;

        // use this if you want the field to only accept decimals and want an easy way to convert the value
        public bool DecimalOnly = false;

        private bool HasInitted = false;

        // these are the prefab objects this panel will be using for backing logic
        private GameObject InputFieldObj = null;
        private GameObject DropdownFieldObj = null;

        public void SafeSetup()
        {
            // Runs once; later calls do nothing, so child lookups and defaults are not reapplied.
            if (HasInitted)
            {
                return;
            }
            HasInitted = true;
            // may be input field or dropdown
            var inp = transform.Find("InputField");
            if (inp != null)
            {
                InputFieldObj = inp.gameObject;
            }
            var drp = transform.Find("DropdownField");
            if (drp != null)
            {
                DropdownFieldObj = drp.gameObject;
            }

            // Both setters are called; each returns at once when its child object is absent.
            SetInputFieldText(DefaultVal);
            SetDropdownChoice(DefaultVal, true);

            SetStrings();
        }

        public void SetInputPlaceholderText(string placeholderText)
        {
            var inputefield = InputFieldObj;
            if( inputefield != null)
            {
                AUIHelpers.SetFirstChildTMPTextOrTextRecursively(inputefield.transform, placeholderText);
            }
        }

        // sets the selected option and clears the options then sets them again (to the strings field)
        // update strings is for optimization - it prevents reconstruction of strings if the stings havent changed
        // return the string value of the new index
        public string SetDropdownIndex(int dropdownIndex, bool updateStrings)
        {
            var retrunItemText = "";
            if (DropdownFieldObj == null)
            {
                return retrunItemText;
            }

            TMP_Dropdown drop;
            Dropdown dropdown;
            GetDropdownInternal(out drop, out dropdown);

            if (drop != null)
            {
                if (updateStrings)
                {
                    drop.ClearOptions();
                    drop.AddOptions(DropdownStrings);
                }
                // The out-of-range index still goes to the dropdown; only the returned text stays
                // empty.
                if (dropdownIndex < drop.options.Count)
                {
                    retrunItemText = drop.options[dropdownIndex].text;
                }
                drop.value = dropdownIndex;
            }
            else if (dropdown != null)
            {
                if (updateStrings)
                {
                    dropdown.ClearOptions();
                    dropdown.AddOptions(DropdownStrings);
                }
                if (dropdownIndex < dropdown.options.Count)
                {
                    retrunItemText = dropdown.options[dropdownIndex].text;
                }
                dropdown.value = dropdownIndex;
            }
            return retrunItemText;
        }

        // sets the selected option and clears the options then sets them again (to the choice param)
        // update strings is for optimization - it prevents reconstruction of strings if the stings havent changed
        // return value is the selected index, or -1 if there is no dropdown
        public int SetDropdownChoice(string choice, bool updateStrings)
        {
            if (DropdownFieldObj == null)
            {
                return -1;
            }
            // The choice is kept as the default even if it is not in the list, in which case index
            // 0 is selected.
            DefaultVal = choice;
            var index = 0;
            // find the match and set the index
            for (int i = 0; i < DropdownStrings.Count; i++)
            {
                if (DropdownStrings[i] == DefaultVal)
                {
                    index = i;
                    break;
                }
            }
            TMP_Dropdown drop;
            Dropdown dropdown;
            // basically just get the Dropdown or TMP_Dropdown (whichever one exists)
            GetDropdownInternal(out drop, out dropdown);

            // set logic (both behave the same way)
            if (drop != null)
            {
                if (updateStrings)
                {
                    drop.ClearOptions();
                    drop.AddOptions(DropdownStrings);
                }
                drop.value = index;
            }
            else if (dropdown != null)
            {
                if (updateStrings)
                {
                    dropdown.ClearOptions();
                    dropdown.AddOptions(DropdownStrings);
                }
                dropdown.value = index;
            }
            return index;
        }

        // Sets value on input field.
        // Numeric fields fall back to "0" if no text is given
        public void SetInputFieldText(string fieldText)
        {
            if (InputFieldObj == null)
            {
                return;
            }

            // HACK - Fallback
            var useText = fieldText;

            if (string.IsNullOrEmpty(useText))
            {
                // Numeric fields never start empty; text fields keep an empty string.
                if (IntegerOnly || DecimalOnly)
                {
                    useText = "0";
                }
            }
            DefaultVal = useText;

            // Apply text
            TMP_InputField inputField;
            InputField uiInputField;
            GetInputFieldInternal(out inputField, out uiInputField);


            if (inputField != null)
            {
                inputField.text = useText;
                // Integer takes precedence; when both flags are set, decimal is never applied.
                if (IntegerOnly && inputField.contentType != TMP_InputField.ContentType.IntegerNumber)
                {
                    inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
                }
                else if (DecimalOnly && inputField.contentType != TMP_InputField.ContentType.DecimalNumber)
                {
                    inputField.contentType = TMP_InputField.ContentType.DecimalNumber;
                }
            }
            else if (uiInputField != null)
            {
                uiInputField.text = useText;
                if (IntegerOnly && uiInputField.contentType != InputField.ContentType.IntegerNumber)
                {
                    uiInputField.contentType = InputField.ContentType.IntegerNumber;
                }
                else if (DecimalOnly && uiInputField.contentType != InputField.ContentType.DecimalNumber)
                {
                    uiInputField.contentType = InputField.ContentType.DecimalNumber;
                }
            }
        }

        // Incase the strings were updated in the UI and not in code
        public void SetStrings()
        {
            var useString = RawText;

            // RawText wins over LocKey; with both empty an empty string is written to the first
            // text child.
            if (string.IsNullOrEmpty(useString))
            {
                // Only if not blank - may have been set by the raw code
                if (!string.IsNullOrEmpty(LocKey))
                {
                    useString = AStringTable.Instance.GetString(LocKey);
                }
            }

            AUIHelpers.SetFirstChildTMPTextOrTextRecursively(transform, useString);
        }

        // allows you to hook functions onto value change
        // if using input field, use the string listener
        // if using dropdown, use the int listener
        // if both args filled, defaults to string 
        public void SetValueChangeListener(UnityAction<string> listenEventString, UnityAction<int> listenEventInt)
        {
            TMP_InputField tmpInputField;
            InputField uiinputField;
            GetInputFieldInternal(out tmpInputField, out uiinputField);
            TMP_Dropdown tmpDropdown;
            Dropdown uiDropdown;
            GetDropdownInternal(out tmpDropdown, out uiDropdown);
            // Get Callback from owner - hook it up to itself
            if (tmpInputField != null)
            {
                // An input field takes precedence, so a panel with both children only hooks the
                // string listener.
                tmpInputField.onValueChanged.RemoveAllListeners();
                tmpInputField.onValueChanged.AddListener(listenEventString);
            }
            else if (uiinputField != null)
            {
                uiinputField.onValueChanged.RemoveAllListeners();
                uiinputField.onValueChanged.AddListener(listenEventString);
            }
            else if (tmpDropdown != null)
            {
                tmpDropdown.onValueChanged.RemoveAllListeners();
                tmpDropdown.onValueChanged.AddListener(listenEventInt);
            }
            else if (uiDropdown != null)
            {
                uiDropdown.onValueChanged.RemoveAllListeners();
                uiDropdown.onValueChanged.AddListener(listenEventInt);
            }
        }

        // sets the value for Interactable
        public void SetInteractiveFlag(bool isInteractive)
        {
            TMP_InputField tmpInputField;
            InputField uiinputField;
            GetInputFieldInternal(out tmpInputField, out uiinputField);
            TMP_Dropdown tmpDropdown;
            Dropdown uiDropdown;
            GetDropdownInternal(out tmpDropdown, out uiDropdown);
            if (tmpInputField != null)
            {
                tmpInputField.interactable = isInteractive;
            }
            else if (uiinputField != null)
            {
                uiinputField.interactable = isInteractive;
            }
            else if (tmpDropdown != null)
            {
                tmpDropdown.interactable = isInteractive;
            }
            else if (uiDropdown != null)
            {
                uiDropdown.interactable = isInteractive;
            }
        }

        // simple for minimal typing
        // may return multiple types of input field objects
        protected void GetInputFieldInternal(out TMP_InputField tmpInputField, out InputField inputField)
        {
            tmpInputField = null;
            inputField = null;
            if (InputFieldObj != null)
            {
                tmpInputField = InputFieldObj.GetComponent<TMP_InputField>();
                inputField = InputFieldObj.GetComponent<InputField>();
            }
        }

        // simple for minimal typing
        // may or does return multiple types of dropdown objects
        protected void GetDropdownInternal(out TMP_Dropdown tmpDropdown, out Dropdown dropdown)
        {
            tmpDropdown = null;
            dropdown = null;
            if (DropdownFieldObj != null)
            {
                tmpDropdown = DropdownFieldObj.GetComponent<TMP_Dropdown>();
                dropdown = DropdownFieldObj.GetComponent<Dropdown>();
            }
        }

        public string GetAsString()
        {
            TMP_InputField tmpInputField;
            InputField inputField;
            GetInputFieldInternal(out tmpInputField, out inputField);
            if (tmpInputField != null)
            {
                return tmpInputField.text;
            }
            else if (inputField != null)
            {
                return inputField.text;
            }
            else if (DropdownFieldObj != null)
            {
                TMP_Dropdown tmpDropdown;
                Dropdown dropdown;
                GetDropdownInternal(out tmpDropdown, out dropdown);
                if (tmpDropdown != null)
                {
                    // The selected index is used without a range check, so an empty option list
                    // throws here.
                    return tmpDropdown.options[tmpDropdown.value].text;
                }
                else if (dropdown != null)
                {
                    return dropdown.options[dropdown.value].text;
                }
            }
            // Returned when neither field nor dropdown exists; it parses as zero in the numeric
            // getters.
            return "??";
        }

        // normalizes the strings to float if possible or returns the clamped value
        // if not possible to normalize use GetAsSterng
        public float GetAsFloat()
        {
            float val = 0f;
            // Parses with the current UI culture, so the decimal separator follows the player's
            // locale. A failed parse gives 0, which is then clamped.
            float.TryParse(GetAsString(), NumberStyles.Float, CultureInfo.CurrentUICulture, out val);
            if (UseClamp)
            {
                if (val < Clamp.x)
                {
                    val = Clamp.x;
                }
				if (val > Clamp.y)
				{
					val = Clamp.y;
				}
			}
            return val;
        }

        // normalizes the strings to int if possible or returns the clamped value
        // if not possible to normalize use GetAsSterng
        public int GetAsInt()
        {
            int val = 0;
            // Unlike GetAsFloat this parses with the current culture's default integer style. A
            // failed parse gives 0 before clamping, so failure looks like a real zero.
            int.TryParse(GetAsString(), out val);
            if (UseClamp)
            {
                if (val < Clamp.x)
                {
                    // Bounds are floored, so a clamp of (1.5, 9.7) gives the range 2 to 9 after
                    // the comparisons: 1 rounds up past 1.5 only through the later check, and 10
                    // drops to 9.
                    val = Mathf.FloorToInt(Clamp.x);
                }
                if (val > Clamp.y)
                {
                    val = Mathf.FloorToInt(Clamp.y);
                }
            }
            return val;
        }

        // tries to normalize the string to int and returns false if not possible
        // useful for failing certain int only submissions
        // if the normalization is ok, ANDs it with clamped values and sets
        // a sucess value
        public bool TryGetInt(out int retval)
        {
            retval = 0;
            // Unlike GetAsInt, a failed parse is reported instead of becoming zero.
            if (!int.TryParse(GetAsString(), out retval))
            {
                return false;
            }

            if (UseClamp)
            {
                if (retval < Clamp.x)
                {
                    retval = Mathf.FloorToInt(Clamp.x);
                }
                if (retval > Clamp.y)
                {
                    retval = Mathf.FloorToInt(Clamp.y);
                }
            }

            return true;
        }

        public void AddNewStringsToDropdown(List<string> newStrings)
        {
            if(DropdownFieldObj != null)
            {
                TMP_Dropdown tmpDropdown;
                Dropdown dropdown;
                GetDropdownInternal(out tmpDropdown, out dropdown);
                if(tmpDropdown != null)
                {
                    tmpDropdown.AddOptions(newStrings);
                }
                else if (dropdown != null)
                {
                    dropdown.AddOptions(newStrings);
                }
            }
        }


        public void AddNewStringToDropdown(string newString)
        {
            List<string> newstrings = new List<string>();
            newstrings.Add(newString);
            AddNewStringsToDropdown(newstrings);
        }

        public void RefreshDropDown()
        {
            if (DropdownFieldObj != null)
            {
                TMP_Dropdown tmpDropdown;
                Dropdown dropdown;
                GetDropdownInternal(out tmpDropdown, out dropdown);
                if (tmpDropdown != null)
                {
                    // Reset to 0 first so an unmatched default leaves the first option selected.
                    tmpDropdown.value = 0;
                    if (DropdownStrings != null)
                    {
                        tmpDropdown.ClearOptions();
                        tmpDropdown.AddOptions(DropdownStrings);
                        for (int i = 0; i < DropdownStrings.Count; i++)
                        {
                            if (DropdownStrings[i] == DefaultVal)
                            {
                                tmpDropdown.value = i;
                                return;
                            }
                        }
                    }
                }
                else if (dropdown != null)
                {
                    dropdown.value = 0;
                    if (DropdownStrings != null)
                    {
                        dropdown.ClearOptions();
                        dropdown.AddOptions(DropdownStrings);
                        for (int i = 0; i < DropdownStrings.Count; i++)
                        {
                            if (DropdownStrings[i] == DefaultVal)
                            {
                                dropdown.value = i;
                                return;
                            }
                        }
                    }
                }
            }
        }

        public void UpdateLocalDropdownStrings(List<string> strings)
        {
            // Stores the reference only; the visible options change on the next rebuild such as
            // RefreshDropDown.
            DropdownStrings = strings;
        }

        public int GetDropdownIndex()
        {
            if (DropdownFieldObj != null)
            {
                TMP_Dropdown tmpDropdown;
                Dropdown dropdown;
                GetDropdownInternal(out tmpDropdown, out dropdown);
                if (tmpDropdown != null)
                {
                    return tmpDropdown.value;
                }
                else if (dropdown != null)
                {
                    return dropdown.value;
                }
            }
            return -1;
        }
    }
}
