// The start: does what the engine and the scenes would do, then runs frames and reads the host's typed input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo.Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(Console.In, Console.Out);
        }

        public static int Run(TextReader input, TextWriter output)
        {
            HeadlessEngine.RunFrame();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                string arg = words.Length > 1 ? words[1].Trim() : "";
                switch (words[0])
                {
                    case "quit":
                        HeadlessEngine.Reset();
                        return 0;
                    case "wait":
                        HeadlessEngine.RunFrames(arg.Length > 0 ? int.Parse(arg, CultureInfo.InvariantCulture) : 1);
                        break;
                    case "key":
                        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                        HeadlessEngine.RunFrame();
                        break;
                    case "mouse":
                        string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Input.SetMousePosition(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
                        HeadlessEngine.RunFrame();
                        break;
                    case "press":
                        Input.PressKey(KeyCode.Mouse0 + int.Parse(arg, CultureInfo.InvariantCulture));
                        HeadlessEngine.RunFrame();
                        break;
                    case "click":
                        Click(FindPath(arg), output);
                        HeadlessEngine.RunFrame();
                        break;
                    case "show":
                        Show(FindPath(arg), output, "");
                        break;
                    default:
                        output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            HeadlessEngine.Reset();
            return 0;
        }

        // An object path: the root object's name, then child names, separated by '/'.
        private static GameObject FindPath(string path)
        {
            string[] parts = path.Split('/', 2);
            foreach (GameObject root in HeadlessEngine.GetRootGameObjects())
            {
                if (root.name == parts[0])
                {
                    if (parts.Length == 1)
                    {
                        return root;
                    }
                    Transform child = root.transform.Find(parts[1]);
                    if (child != null)
                    {
                        return child.gameObject;
                    }
                }
            }
            return null;
        }

        private static void Click(GameObject target, TextWriter output)
        {
            if (target == null)
            {
                output.WriteLine("no such object");
                return;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(eventData);
            }
        }

        private static void Show(GameObject target, TextWriter output, string indent)
        {
            if (target == null)
            {
                output.WriteLine("no such object");
                return;
            }
            string texts = "";
            foreach (TMPro.TMP_Text text in target.GetComponents<TMPro.TMP_Text>())
            {
                texts += " \"" + text.text + "\"";
            }
            foreach (UnityEngine.UI.Text text in target.GetComponents<UnityEngine.UI.Text>())
            {
                texts += " \"" + text.text + "\"";
            }
            output.WriteLine(indent + target.name + (target.activeSelf ? "" : " (inactive)") + texts);
            foreach (Transform child in target.transform)
            {
                Show(child.gameObject, output, indent + "  ");
            }
        }
    }
}
