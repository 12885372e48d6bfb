/*
 * Declares the UnityEvent types an option raises, small wrapper classes for stored option data,
 * and AOptionConfig, which is one option read from XML attributes within an AOptionTab. A config's
 * runtime Value and Callbacks are kept out of serialization. CopyLeavingCallbacksAsIs refreshes a
 * config's data from another config while keeping the listeners already subscribed. Labels,
 * tooltips, hotkeys and dropdown entries are looked up in AStringTable under keys built from a
 * caller's prefix plus the option Key, with fallbacks to the raw key, DefaultDesc, DefaultValue or
 * choices taken from a card.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;
using System.Xml.Serialization;

namespace ElveNo
{
    public class AOptionNamedFloatChangedEvent : UnityEvent<string, float> { }

    public class AOptionFloatChangedEvent : UnityEvent<float> { }

    public class AOptionNamedStringChangedEvent : UnityEvent<string, string> { }

    public class AOptionStringChangedEvent : UnityEvent<string> { }

    public class AOptionNamedBoolChangedEvent : UnityEvent<string, bool> { }

    public class AOptionBoolChangedEvent : UnityEvent<bool> { }

    public class AOptionNamedIntChangedEvent : UnityEvent<string, int> { }

    public class AOptionIntChangedEvent : UnityEvent<int> { }

    public class AOptionButtonEvent : UnityEvent { }

    /// <summary>
    /// The field names are lowercase because a JSON serializer matches fields by name; the expected
    /// shape is an "options" object holding "language".
    /// </summary>
    [Serializable]
    public class AJsonOptionsEntry
    {
        public string language;
    }

    [Serializable]
    public class AJsonOptions
    {
        public AJsonOptionsEntry options;
    }

    public class AOptionsValuesWrapper
    {
        public List<AOptionsValueEntry> OptionsValues; 
    }

    /// <summary>
    /// Holds one option's listeners; the two choice delegates supply dropdown entries while the
    /// game runs, not from XML.
    /// </summary>
    public class AOptionCallbacks
    {
        public UnityEvent OnOptionChanged = new UnityEvent();
        public AOptionNamedFloatChangedEvent OnNamedFloatChanged = new AOptionNamedFloatChangedEvent();

        public AOptionFloatChangedEvent OnFloatChanged = new AOptionFloatChangedEvent();

        public AOptionNamedStringChangedEvent OnNamedStringChanged = new AOptionNamedStringChangedEvent();

        public AOptionStringChangedEvent OnStringChanged = new AOptionStringChangedEvent();

        public AOptionNamedBoolChangedEvent OnNamedBoolChanged = new AOptionNamedBoolChangedEvent();

        public AOptionBoolChangedEvent OnBoolChanged = new AOptionBoolChangedEvent();

        public AOptionIntChangedEvent OnIntChanged = new AOptionIntChangedEvent();
        public AOptionButtonEvent OnButtonClick = new AOptionButtonEvent();

        /// <summary>
        /// Returns unlocalized choice keys, which GetLocalizedDropdownChoices then looks up with
        /// the prefix.
        /// </summary>
        public OptionChoicesDelegate OptionChoicesCallback;
        public OptionChoicesDelegate OptionChoicesLocalizedCallback;        // this gets main entries for localization if specified
    }

    [Serializable]
    public class AOptionConfig
    {
        // Settings sent in by manager setup
        [XmlAttribute(AttributeName = "key")]
        public string Key;
        [XmlAttribute(AttributeName = "type")]
        public AOptionType OptionType;
        [XmlAttribute(AttributeName = "defaultValue")]
        public string DefaultValue;
        [XmlAttribute(AttributeName = "minValue")]
        public float MinValue;
        /// <summary>
        /// When the XML omits these attributes, MaxValue defaults to 100 and MinValue to 0.
        /// </summary>
        [XmlAttribute(AttributeName = "maxValue")]
        public float MaxValue = 100.0f;
        /// <summary>
        /// The runtime value, never read from XML; CopyLeavingCallbacksAsIs resets it to the
        /// default value.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public string Value = "";
        [XmlAttribute(AttributeName = "valueFormat")]
        public string ValueFormat = AOptionsManager.cDefaultFloatValueFormat;
        [XmlAttribute(AttributeName = "zeroTo100")]
        public bool ZeroToOneHundred = false;
        [XmlAttribute(AttributeName = "useWholeNumber")]
        public bool UseWholeNumber = false;
        [XmlAttribute(AttributeName = "showInOptions")]
        public bool ShowInOptions = true;
        [XmlAttribute(AttributeName = "autoCreate")]
        public bool AutoCreate = true;
        [XmlAttribute(AttributeName = "choices")]
        public string CommaDelimitedChoices;
        [XmlAttribute(AttributeName = "onlyForMainMenu")]
        public bool OnlyForMainMenu = false;
        [XmlAttribute(AttributeName = "onlyForInGame")]
        public bool OnlyForInGame = false;
        [XmlAttribute(AttributeName = "invokeCallbackOnChange")]
        public bool InvokeCallbacksOnChange = true;
        [XmlAttribute(AttributeName = "defaultDesc")]
        public string DefaultDesc;
        [XmlAttribute(AttributeName = "requiredContentID")]
        public string RequiredContentID;
        [XmlAttribute(AttributeName = "debugLevel")]
        public int DebugLevel = 0;

        [XmlAttribute(AttributeName = "deckID")]
        public string DeckID;
        [XmlAttribute(AttributeName = "cardID")]
        public string CardID;

        /// <summary>
        /// Neither serialized nor copied, so listeners survive when this config's data is refreshed
        /// from another one.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public AOptionCallbacks Callbacks;

        /// <summary>
        /// Key and Callbacks are left as they are. Value is set from copyFrom.DefaultValue, not
        /// from copyFrom.Value, so any current setting returns to its default.
        /// </summary>
        public void CopyLeavingCallbacksAsIs(AOptionConfig copyFrom)
        {
            this.DefaultValue = copyFrom.DefaultValue;
            this.MinValue = copyFrom.MinValue;
            this.MaxValue = copyFrom.MaxValue;
            this.Value = copyFrom.DefaultValue;
            this.ZeroToOneHundred = copyFrom.ZeroToOneHundred;
            this.UseWholeNumber = copyFrom.UseWholeNumber;
            this.ValueFormat = copyFrom.ValueFormat;
            this.OptionType = copyFrom.OptionType;
            this.CommaDelimitedChoices = copyFrom.CommaDelimitedChoices;
            this.OnlyForMainMenu = copyFrom.OnlyForMainMenu;
            this.OnlyForInGame = copyFrom.OnlyForInGame;
            this.ShowInOptions = copyFrom.ShowInOptions;
            this.AutoCreate = copyFrom.AutoCreate;
            this.InvokeCallbacksOnChange = copyFrom.InvokeCallbacksOnChange;
            this.DefaultDesc = copyFrom.DefaultDesc;
            this.RequiredContentID = copyFrom.RequiredContentID;
            this.DebugLevel = copyFrom.DebugLevel;
            this.DeckID = copyFrom.DeckID;
            this.CardID = copyFrom.CardID;

            // && binds tighter than ||, so UseWholeNumber alone forces the int format.
            // ZeroToOneHundred does so only while the format is still the float default; with a
            // custom format, ZeroToOneHundred keeps it.
            if (ZeroToOneHundred && this.ValueFormat.Equals(AOptionsManager.cDefaultFloatValueFormat) || UseWholeNumber)
            {
                this.ValueFormat = AOptionsManager.cDefaultIntValueFormat;
            }
        }

        /// <summary>
        /// Without a string table, returns the raw Key with an empty tooltip and hotkey. Only
        /// key-mapping options replace lookups that start with "BAD"; for other types, such strings
        /// are returned as they are.
        /// </summary>
        public string GetLocalizedLabelAndTooltip(string prefix, out string optionTooltip, out string optionHotKey)
        {
            string option = Key;
            optionTooltip = "";
            optionHotKey = "";

            if (AStringTable.Instance != null)
            {
                option = AStringTable.Instance.GetString(prefix + Key);
                optionTooltip = AStringTable.Instance.GetString(prefix + Key + "-Tooltip");
                if (OptionType == AOptionType.OptionKeyMapping)
                {
                    // we don't want keys to show up as bad in the UI, default to description
                    if (option.StartsWith("BAD"))
                    {
                        option = this.DefaultDesc;
                    }

                    optionHotKey = AStringTable.Instance.GetString(prefix + Key + "-HotKey");

                    // default to default value if no key description is given
                    if (optionHotKey.StartsWith("BAD"))
                    {
                        optionHotKey = this.DefaultValue;
                    }

                    if (optionTooltip.StartsWith("BAD"))
                    {
                        optionTooltip = "";
                    }
                }
            }

            return option;
        }

        /// <summary>
        /// Appends to the caller's list and does nothing for types other than dropdowns. Choices
        /// come from the first source present: comma-separated text, then callbacks, then a card.
        /// </summary>
        public void GetLocalizedDropdownChoices(string prefix, List<string> localizedChoices)
        {
            if (OptionType != AOptionType.OptionDropdown)
            {
                return;
            }

            List<string> unlocalizedChoices = new List<string>();

            if (!string.IsNullOrEmpty(CommaDelimitedChoices))
            {
                // choices are manually set, use the entries for look up
                unlocalizedChoices = AGame.Split(CommaDelimitedChoices, ',');
            }
            else if (this.Callbacks != null)
            {
                if (this.Callbacks.OptionChoicesCallback != null)
                {
                    unlocalizedChoices = this.Callbacks.OptionChoicesCallback.Invoke();
                }

                if (this.Callbacks.OptionChoicesLocalizedCallback != null)
                {
                    // Localized results go straight into the output; if they add anything, the
                    // fallback below skips the unlocalized keys.
                    localizedChoices.AddRange(this.Callbacks.OptionChoicesLocalizedCallback.Invoke());
                }
            }
            else if (!string.IsNullOrEmpty(CardID) && ADeckManager.Instance != null)
            {
                // pull from card
                ACard card = ADeckManager.Instance.FindCardFromDeck(DeckID, CardID, DeckZone.DZ_Definition, true);
                // Only a choice-type card contributes. Each index tries "<CardID>-Choice-<i>" and
                // then "<prefix><Key>-Choice-<i>", and an index with neither string is skipped, so
                // the list can be shorter than card.Choices.
                if (card != null && card.ExecutionType == CardEffectExecutionType.CX_Choice)
                {
                    for(int i = 0; i < card.Choices.Count; ++i)
                    {
                        string key = string.Format("{0}-Choice-{1}", CardID, i);
                        string localString;
                        if (AStringTable.Instance.TryGetString(key, out localString))
                        {
                            localizedChoices.Add(localString);
                        }
                        else
                        {
                            key = string.Format("{0}{1}-Choice-{2}", prefix, Key, i);
                            if (AStringTable.Instance.TryGetString(key, out localString))
                            {
                                localizedChoices.Add(localString);
                            }
                        }
                    }
                }
            }

            // Also skipped if the caller passed a non-empty list. Example: prefix "Opt-" and
            // choices "Low,High", with only "Opt-Low" defined, give the localized Low followed by
            // the raw "High".
            if (localizedChoices.Count == 0)
            {
                foreach (string optionKey in unlocalizedChoices)
                {
                    string localString;
                    if (AStringTable.Instance.TryGetString(prefix + optionKey, out localString))
                    {
                        localizedChoices.Add(localString);
                    }
                    else
                    {
                        localizedChoices.Add(optionKey);
                    }
                }
            }
        }

        public string GetLocalizedDropdownChoice(string prefix, int entryIndex)
        {
            // Falls back to the index as text, for example "2".
            string option = string.Format("{0}", entryIndex);
            string localString;
            if (AStringTable.Instance.TryGetString(string.Format("{0}{1}-Choice-{2}", prefix, Key, entryIndex), out localString))
            {
                option = localString;
            }


            return option;
        }

        /// <summary>
        /// Tries "&lt;prefix&gt;&lt;Key&gt;-Choice-&lt;i&gt;-Tooltip" first, then the same pattern
        /// with CardID when one is set. Returns false if neither lookup succeeds.
        /// </summary>
        public bool GetLocalizedDropdownEntryTooltip(int entryIndex, string prefix, out string tooltipText)
        {
            tooltipText = "";

            string tipKey = string.Format("{0}{1}-Choice-{2}-Tooltip", prefix, Key, entryIndex);
            if (!AStringTable.Instance.CheckGetString(tipKey, out tooltipText))
            {
                if (string.IsNullOrEmpty(CardID))
                {
                    return false;
                }
                tipKey = string.Format("{0}{1}-Choice-{2}-Tooltip", prefix, CardID, entryIndex);
                if (!AStringTable.Instance.CheckGetString(tipKey, out tooltipText))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Each &lt;Option&gt; element in the XML becomes an AOptionConfig in Options;
    /// EnableHotkeyButtons defaults to false.
    /// </summary>
    [Serializable]
    public class AOptionTab
    {
        [XmlAttribute(AttributeName = "name")]
        public string name;
        [XmlAttribute(AttributeName = "enableHotkeyButtons")]
        public bool EnableHotkeyButtons = false;

        [XmlArrayItem(ElementName = "Option")]
        public List<AOptionConfig> Options;
    }
}
