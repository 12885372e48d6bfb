/*
 * Holds the localized text for the game as a key-to-string table loaded from XML TextAssets under
 * Resources. ReloadStrings clears everything, loads the en_us files first and then overlays the
 * selected language's files, so any key the translation lacks keeps its English value. An entry
 * can be an import that points at another key; it stays in UnresolvedImports until a lookup
 * resolves it and caches the result in StringTable. The component registers with AOptionsManager
 * in Awake so that changing the language option reloads the table. Finished loads fire OnRefresh
 * and then update ALocTextStatic's registered objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ElveNo
{
    public class AStringTable : MonoBehaviour
    {
        /// <summary>
        /// Resolved key-to-text map. Every lookup checks it first, and resolved imports are added
        /// to it.
        /// </summary>
        protected Dictionary<string, string> StringTable = new Dictionary<string, string>();
        /// <summary>
        /// The TextAssets read by the current load. ClearDictionaries empties it, and ReloadStrings
        /// fills it again.
        /// </summary>
        public List<UnityEngine.TextAsset> Contents = new List<TextAsset>();
        /// <summary>
        /// Maps a key to the key it imports from, for entries whose value is still pending.
        /// ResolveImport moves an entry from here into StringTable once its target is found.
        /// </summary>
        protected Dictionary<string, string> UnresolvedImports = new Dictionary<string, string>();
        /// <summary>
        /// When true, plain values pass through FunkyString as they are loaded, and resolved
        /// imports pass through it again.
        /// </summary>
        private bool StringFunkifier;
        public Language LangSelect;
        /// <summary>
        /// Set in Awake to the most recently awakened instance. The static language callbacks do
        /// nothing, or fall back, while it is null.
        /// </summary>
        public static AStringTable Instance;
        public delegate void RefreshDelegate();
        public RefreshDelegate OnRefresh;

        /// <summary>
        /// Registers both language-list providers and the change listener for the language option,
        /// so the options UI can list languages and language changes come back here.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            AOptionsManager.AddOptionChoiceCallback(
                AOptionsManager.cOptionLanguage, GetNonLocalizedLanguageList);
            AOptionsManager.AddOptionChoiceLocalizedCallback(
                AOptionsManager.cOptionLanguage, GetLocalizedLanguageList);
            AOptionsManager.AddStringChangedListener(AOptionsManager.cOptionLanguage, ApplyLanguageChange);
        }

        private void Start()
        {
            // Does the first load. Because ApplyStartingText passes initialLoad as false,
            // OnRefresh fires here too.
            ApplyStartingText();
        }

        private void ClearDictionaries()
        {
            Contents.Clear();
            StringTable.Clear();
            UnresolvedImports.Clear();
        }

        /// <summary>
        /// Parses one AStringTableWrapper XML asset into the tables and returns the number of
        /// entries it held. That count includes entries skipped for an empty key: three entries
        /// with one empty key return 3 but store 2. Later files replace earlier values for the same
        /// key, which is how a translation overlays en_us.
        /// </summary>
        public int AddStringsFromXML(TextAsset tac)
        {
            if (tac == null)
            {
                ALogger.LogWarning("AddStringsFromXML called with null TextAsset!");
                return 0;
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(AStringTableWrapper));
            AStringTableWrapper result = new AStringTableWrapper();
            using (Stream stream = AGame.GenerateStreamFromString(tac.text))
            {
                // A parse failure is only logged. The result then stays as the freshly constructed
                // wrapper, and the empty-entries check below decides the return value.
                try
                {
                    result = xmlSerializer.Deserialize(stream) as AStringTableWrapper;
                }
                catch (System.Exception e)
                {
                    ALogger.LogWarning("Exception thrown loading string file " + tac.name);
                    ALogger.LogWarning(e.ToString());
                }
            }

            if (result.Entries == null || result.Entries.Length == 0)
            {
                ALogger.LogWarning("found no string entries in " + tac.name);
                return 0;
            }

            int i;
            int count = 0;
            for (i = 0; i < result.Entries.Length; ++i)
            {
                string key = result.Entries[i].Key;
                string import = result.Entries[i].Import;
                // An entry with no Import carries its own text. An entry with an Import defers to
                // another key.
                if (string.IsNullOrEmpty(import))
                {
                    string val = result.Entries[i].Value;
                    if (StringFunkifier && val != null)
                    {
                        val = FunkyString(val);
                    }

                    // Entries with a null or empty key are counted but never stored.
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (StringTable.ContainsKey(key))
                        {
                            StringTable.Remove(key);
                        }

                        StringTable.Add(key, val);
                    }
                }
                else if (!string.IsNullOrEmpty(key))
                {
                    // Removing the key from StringTable makes the import win over a plain value
                    // loaded earlier, for example an en_us string that a translation redirects to
                    // another key.
                    StringTable.Remove(key);
                    if (UnresolvedImports.ContainsKey(key))
                    {
                        UnresolvedImports.Remove(key);
                    }

                    UnresolvedImports.Add(key, import);
                }

                ++count;
            }

            return count;
        }

        public int AddStrings(string resPath)
        {
            TextAsset tac = Resources.Load(resPath, typeof(TextAsset)) as TextAsset;
            if (tac == null)
            {
                ALogger.LogWarningFormat("StringTable.AddStrings, could not find file {0}", resPath);
                return 0;
            }

            return AddStringsFromXML(tac);
        }

        /// <summary>
        /// Returns the text for an import key, or "" if the key is not an import or its chain
        /// cannot be resolved. If the target key is already in StringTable, the value is copied in
        /// under this key and the import entry is dropped. Otherwise the target is resolved as an
        /// import itself, recursing through depths 0 to 5; a chain still unresolved at depth 6 logs
        /// a warning and gives "". In a chain A→B→C, a lookup of A caches only B and returns C's
        /// text. A itself is cached on a later lookup, once B is in StringTable.
        /// </summary>
        public string ResolveImport(string key, int recursiveDepth = 0)
        {
            if (!UnresolvedImports.ContainsKey(key))
            {
                return "";
            }

            string search = UnresolvedImports[key];
            if (StringTable.ContainsKey(search))
            {
                string retval = StringTable[search];
                if (StringFunkifier)
                {
                    retval = FunkyString(retval);
                }

                // Add throws if the key is already present, so this relies on AddStringsFromXML
                // having removed the key when it recorded the import.
                StringTable.Add(key, retval);
                UnresolvedImports.Remove(key);
                return retval;
            }
            else
            {
                int kMaxImportDepth = 5;
                if (recursiveDepth > kMaxImportDepth)
                {
                    ALogger.LogWarning(string.Format("ResolveImport could not find import key {0}, when resolving key {1} at depth {2}",
                        search, key, recursiveDepth));
                }
                else
                {
                    return ResolveImport(search, recursiveDepth + 1);
                }
            }

            return "";
        }

        /// <summary>
        /// Behaves like TryGetString: it yields the text, or "" and false. A resolved import whose
        /// text is empty counts as not found.
        /// </summary>
        public bool CheckGetString(string key, out string stringVal)
        {
            if (StringTable.ContainsKey(key))
            {
                stringVal = StringTable[key];
                return true;
            }

            stringVal = ResolveImport(key, 0);
            if (string.IsNullOrEmpty(stringVal))
            {
                stringVal = "";
                return false;
            }

            return true;
        }

        /// <summary>
        /// For display. A key that is not found comes back bracketed, so "Foo" shows as "[Foo]"
        /// rather than an empty string.
        /// </summary>
        public string GetString(string key)
        {
            if (StringTable.ContainsKey(key))
            {
                return StringTable[key];
            }

            string fromImport = ResolveImport(key, 0);
            if (!string.IsNullOrEmpty(fromImport))
            {
                return fromImport;
            }

            return string.Format("[{0}]", key);
        }

        public bool TryGetString(string key, out string val)
        {
            if (StringTable.ContainsKey(key))
            {
                val = StringTable[key];
                return true;
            }

            string fromImport = ResolveImport(key, 0);
            if (!string.IsNullOrEmpty(fromImport))
            {
                val = fromImport;
                return true;
            }

            val = "";
            return false;
        }

        /// <summary>
        /// Lists keys in StringTable that start with keyRoot, leaving out those ending in
        /// excludePostFix; a null or empty postfix excludes nothing. Imports that have not been
        /// resolved yet are not included.
        /// </summary>
        public List<string> GetAllStringKeys(string keyRoot, string excludePostFix)
        {
            List<string> retval = new List<string>();
            foreach (string key in StringTable.Keys)
            {
                if (key.StartsWith(keyRoot))
                {
                    if (string.IsNullOrEmpty(excludePostFix) || !key.EndsWith(excludePostFix))
                    {
                        retval.Add(key);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Swaps certain letters for look-alike digits or symbols, in either case, and copies other
        /// characters unchanged. Text from a '&lt;' to the next '&gt;' is copied verbatim, so
        /// markup tags survive; for example "Test &lt;b&gt;" becomes "7357 &lt;b&gt;". An unclosed
        /// '&lt;' leaves the rest of the string untouched. Null or empty input returns "".
        /// </summary>
        public string FunkyString(string baseStr)
        {
            string output = "";
            bool inSkipBlock = false;
            if (baseStr == null || baseStr.Length == 0)
            {
                return output;
            }

            foreach (char c in baseStr)
            {
                switch (c)
                {
                case 'E':
                case 'e':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += '3';
                    }

                    break;
                case 'A':
                case 'a':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += '4';
                    }

                    break;
                case 'S':
                case 's':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += '5';
                    }

                    break;
                case 'I':
                case 'i':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += '1';
                    }

                    break;
                case 'T':
                case 't':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += '7';
                    }

                    break;
                case 'V':
                case 'v':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += @"\/";
                    }

                    break;
                case 'M':
                case 'm':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += "^^";
                    }

                    break;
                case 'O':
                case 'o':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += "()";
                    }

                    break;
                case 'X':
                case 'x':
                    if (inSkipBlock)
                    {
                        output += c;
                    }
                    else
                    {
                        output += "><";
                    }

                    break;
                case '>':
                    output += c;
                    inSkipBlock = false;
                    break;
                case '<':
                    output += c;
                    inSkipBlock = true;
                    break;
                default:
                    output += c;
                    break;
                }
            }

            return output;
        }

        public Language GetLanguage()
        {
            return LangSelect;
        }

        public string GetLanguageString()
        {
            return LangSelect.ToString();
        }

        /// <summary>
        /// Casts without checking. An index with no enum member returns the number as text, for
        /// example "99", which SetStartLanguage then rejects as a name.
        /// </summary>
        public string GetLanguageStringFromIndex(int index)
        {
            return ((Language)index).ToString();
        }

        public int GetLanguageIndex()
        {
            return (int)LangSelect;
        }

        /// <summary>
        /// The enum member names in declaration order. The localized list below keeps the same
        /// order, so an index means the same language in both lists.
        /// </summary>
        public static List<string> GetNonLocalizedLanguageList()
        {
            return new List<string>(System.Enum.GetNames(typeof(Language)));
        }

        /// <summary>
        /// Looks each language up under "UI-MainMenu-LanguageName-{name}". A missing key shows as
        /// its bracketed form from GetString. Without an instance, the raw enum names are returned
        /// instead.
        /// </summary>
        public static List<string> GetLocalizedLanguageList()
        {
            List<string> nonLocalized = GetNonLocalizedLanguageList();
            List<string> localized = new List<string>();
            if (Instance != null)
            {
                foreach (string name in nonLocalized)
                {
                    if (Instance != null)
                    {
                        localized.Add(Instance.GetString(string.Format("UI-MainMenu-LanguageName-{0}", name)));
                    }
                }
            }
            else
            {
                ALogger.Log("Warning: Attempt to fetch LanguageList without AStringTable instance.");
                localized = nonLocalized;
            }

            return localized;
        }

        /// <summary>
        /// The language-option listener. It resolves the option string to LangSelect and then does
        /// a full reload, which fires OnRefresh.
        /// </summary>
        public static void ApplyLanguageChange(string newLanguage)
        {
            if (Instance != null)
            {
                Instance.SetStartLanguage(newLanguage);
                Instance.ReloadStrings(Instance.LangSelect.ToString(), false);
            }
        }

        /// <summary>
        /// Picks LangSelect from the given string, or from the stored language option when the
        /// string is null or empty. An enum member name is used as is. Otherwise a number such as
        /// "1" selects the member with that value. Anything else, including a number with no
        /// member, falls back to en_us.
        /// </summary>
        public void SetStartLanguage(string optionsLanguage = null)
        {
            if (string.IsNullOrEmpty(optionsLanguage) && AOptionsManager.Instance != null)
            {
                optionsLanguage = AOptionsManager.Instance.GetStringValue(AOptionsManager.cOptionLanguage);
            }

            int languageIndex = 0;

            // Enum.IsDefined with a string matches member names only, so numeric strings fall
            // through to the index branch.
            if (!string.IsNullOrEmpty(optionsLanguage) && System.Enum.IsDefined(typeof(Language), optionsLanguage))
            {
                LangSelect = (Language)System.Enum.Parse(typeof(Language), optionsLanguage);
            }
            else if (!string.IsNullOrEmpty(optionsLanguage) &&
                     int.TryParse(optionsLanguage, out languageIndex) &&
                     System.Enum.IsDefined(typeof(Language), GetLanguageStringFromIndex(languageIndex)))
            {
                if (System.Enum.IsDefined(typeof(Language), languageIndex))
                {
                    LangSelect = (Language)System.Enum.Parse(typeof(Language), GetLanguageStringFromIndex(languageIndex));
                }
            }
            else
            {
                LangSelect = Language.en_us;
            }
        }

        public void ApplyStartingText()
        {
            ClearDictionaries();
            SetStartLanguage();
            ReloadStrings(LangSelect.ToString(), false);
        }

        /// <summary>
        /// Enum.Parse throws if the language is not a Language member name. The en_us pass always
        /// runs first so the selected language only overrides keys, and en_us is not loaded a
        /// second time when it is itself selected. OnRefresh is skipped when initialLoad is true,
        /// but registered ALocTextStatic objects are always updated.
        /// </summary>
        public void ReloadStrings(string language, bool initialLoad)
        {
            ClearDictionaries();
            LangSelect = (Language)System.Enum.Parse(typeof(Language), language);
            foreach (TextAsset tac in Resources.LoadAll(string.Format("Text/{0}", Language.en_us.ToString())))
            {
                Contents.Add(tac);
                AddStringsFromXML(tac);
            }

            if (LangSelect != Language.en_us)
            {
                foreach (TextAsset tac in Resources.LoadAll(string.Format("Text/{0}", language)))
                {
                    Contents.Add(tac);
                    AddStringsFromXML(tac);
                }
            }

            if (!initialLoad)
            {
                if (OnRefresh != null)
                {
                    OnRefresh();
                }
            }

            ALocTextStatic.UpdateRegisteredObjs();
        }

        public void ReloadStrings(string language)
        {
            ReloadStrings(language, false);
        }
    }
}
