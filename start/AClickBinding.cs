// The start's stand-in for a click binding set in a scene or prefab (a persistent onClick listener).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo.Start
{
    /// <summary>
    /// Wires a button to a parameterless method (public or not) of a component when it wakes, as the persistent
    /// listener a scene stores would; being a component, it is copied (and its references remapped)
    /// with the prefab it sits in.
    /// </summary>
    public class AClickBinding : MonoBehaviour
    {
        public Button Button;
        public Toggle Toggle;
        public MonoBehaviour Target;
        public string MethodName;

        private void Awake()
        {
            if ((Button == null && Toggle == null) || Target == null || string.IsNullOrEmpty(MethodName))
            {
                return;
            }
            MethodInfo method = Target.GetType().GetMethod(MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Debug.LogWarning("AClickBinding: " + Target.GetType().Name + " has no method " + MethodName);
                return;
            }
            MonoBehaviour target = Target;
            if (Button != null)
            {
                Button.onClick.AddListener(() => method.Invoke(target, null));
            }
            else
            {
                Toggle.onValueChanged.AddListener(isOn => method.Invoke(target, null));
            }
        }

        /// <summary>Binds the toggle's value change to the target's method.</summary>
        public static void Bind(Toggle toggle, MonoBehaviour target, string methodName)
        {
            AClickBinding binding = toggle.gameObject.AddComponent<AClickBinding>();
            binding.Toggle = toggle;
            binding.Target = target;
            binding.MethodName = methodName;
        }

        /// <summary>Binds the button's click to the target's method.</summary>
        public static void Bind(Button button, MonoBehaviour target, string methodName)
        {
            AClickBinding binding = button.gameObject.AddComponent<AClickBinding>();
            binding.Button = button;
            binding.Target = target;
            binding.MethodName = methodName;
        }
    }
}
