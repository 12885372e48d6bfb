using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// Sets a text component from a string table key, and sets it again whenever the strings are
    /// reloaded (e.g. after a language change).
    /// </summary>
    public class ALocTextStatic : MonoBehaviour
    {
        public string LocKey;

        protected static List<ALocTextStatic> RegisteredObjs = new List<ALocTextStatic>();

        void Awake()
        {
            if (!RegisteredObjs.Contains(this))
            {
                RegisteredObjs.Add(this);
            }
        }

        void Start()
        {
            UpdateText();
        }

        void OnDestroy()
        {
            RegisteredObjs.Remove(this);
        }

        public void UpdateText()
        {
            if (string.IsNullOrEmpty(LocKey) || AStringTable.Instance == null)
            {
                return;
            }
            TMP_Text text = GetComponent<TMP_Text>();
            if (text != null)
            {
                text.text = AStringTable.Instance.GetString(LocKey);
            }
        }

        public static void UpdateRegisteredObjs()
        {
            RegisteredObjs.RemoveAll(o => o == null);
            foreach (ALocTextStatic obj in RegisteredObjs)
            {
                obj.UpdateText();
            }
        }
    }
}
