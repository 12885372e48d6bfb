// The start: does what the engine and the scenes would do, then runs frames and reads the host's typed input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElveNo.Start
{
    public static class Program
    {
        /// <summary>Command-line setting: the folder for saves and settings (Application.persistentDataPath).</summary>
        public const string cArgPersistentDataPath = "-persistentdatapath";
        /// <summary>Command-line setting: the folder of the game's data files (Resources.Root).</summary>
        public const string cArgResourcesRoot = "-resourcesroot";
        /// <summary>Command-line setting: the first seed of the engine's random draws (else new at each launch).</summary>
        public const string cArgRandomSeed = "-randomseed";
        /// <summary>Environment settings used when the command line names none.</summary>
        public const string cEnvPersistentDataPath = "ELVENO_PERSISTENT_DATA_PATH";
        public const string cEnvResourcesRoot = "ELVENO_RESOURCES_ROOT";
        public const string cEnvRandomSeed = "ELVENO_RANDOM_SEED";

        public static int Main(string[] args)
        {
            // The game's log lines go to standard error; the replies to the typed lines to standard output.
            TextWriter output = Console.Out;
            Console.SetOut(Console.Error);
            return Run(args, Console.In, output);
        }

        /// <summary>
        /// Sets the data folders, builds the main-menu world, runs the first frame, then carries out
        /// the typed lines until "quit", the end of the input, or the game quitting. Returns the exit code.
        /// </summary>
        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            Configure(args);
            Application.quitRequested = false;
            Application.quitExitCode = 0;
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrame();
            AWorldBuilder.SetLabelTexts();

            string line;
            while (!Application.quitRequested && (line = input.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string arg = words.Length > 1 ? words[1].Trim() : "";
                if (words[0] == "quit")
                {
                    break;
                }
                try
                {
                    Execute(words[0], arg, output);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
                {
                    output.WriteLine("bad command: " + line.Trim() + " (" + e.Message + ")");
                }
            }
            int exitCode = Application.quitRequested ? Application.quitExitCode : 0;
            if (Application.quitRequested)
            {
                output.WriteLine("the game quit");
            }
            HeadlessEngine.Reset();
            hovered = null;
            Application.quitRequested = false;
            return exitCode;
        }

        /// <summary>Data folders from the command line or the environment; the defaults are the stand-in's.</summary>
        private static void Configure(string[] args)
        {
            string persistent = GetSetting(args, cArgPersistentDataPath, cEnvPersistentDataPath);
            if (!string.IsNullOrEmpty(persistent))
            {
                Directory.CreateDirectory(persistent);
                Application.persistentDataPath = Path.GetFullPath(persistent);
            }
            string resources = GetSetting(args, cArgResourcesRoot, cEnvResourcesRoot);
            Resources.Root = !string.IsNullOrEmpty(resources)
                ? Path.GetFullPath(resources)
                : Path.Combine(AppContext.BaseDirectory, "Resources");
            string seed = GetSetting(args, cArgRandomSeed, cEnvRandomSeed);
            if (!string.IsNullOrEmpty(seed))
            {
                // A run that must repeat fixes the draws made before a game seeds them (random nations, bonuses)
                UnityEngine.Random.InitState(int.Parse(seed, CultureInfo.InvariantCulture));
            }
        }

        private static string GetSetting(string[] args, string argName, string envName)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (string.Equals(args[i], argName, StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }
            return Environment.GetEnvironmentVariable(envName);
        }

        private static void Execute(string command, string arg, TextWriter output)
        {
            switch (command)
            {
                case "wait":
                    HeadlessEngine.RunFrames(arg.Length > 0 ? int.Parse(arg, CultureInfo.InvariantCulture) : 1);
                    break;
                case "key":
                    // "key Escape", or a combination held together for the frame: "key LeftAlt+F4"
                    foreach (string keyName in arg.Split('+', StringSplitOptions.RemoveEmptyEntries))
                    {
                        Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), keyName.Trim(), true));
                    }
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
                case "rclick":
                    Click(FindPath(arg), arg, output, command == "rclick" ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left);
                    HeadlessEngine.RunFrame();
                    break;
                case "hover":
                    Hover(FindPath(arg), arg, output);
                    HeadlessEngine.RunFrame();
                    break;
                case "set":
                    // "set <object path> <value>": a slider's value, or the text typed into an input field
                    int split = arg.LastIndexOf(' ');
                    Set(FindPath(arg.Substring(0, split)), arg.Substring(0, split), arg.Substring(split + 1), output);
                    HeadlessEngine.RunFrame();
                    break;
                case "show":
                    GameObject target = FindPath(arg);
                    if (target == null)
                    {
                        output.WriteLine("no such object: " + arg);
                    }
                    else
                    {
                        Show(target, output, "");
                    }
                    break;
                default:
                    output.WriteLine("unknown command: " + command);
                    break;
            }
        }

        /// <summary>
        /// An object path: the root object's name, then child names, separated by '/'; "name#n" is
        /// the n-th child of that name (from 1), where several children share it.
        /// </summary>
        public static GameObject FindPath(string path)
        {
            string[] parts = path.Split('/');
            foreach (GameObject root in HeadlessEngine.GetRootGameObjects())
            {
                if (root.name == parts[0])
                {
                    Transform current = root.transform;
                    for (int i = 1; i < parts.Length && current != null; i++)
                    {
                        current = FindChild(current, parts[i]);
                    }
                    if (current != null)
                    {
                        return current.gameObject;
                    }
                }
            }
            return null;
        }

        private static Transform FindChild(Transform parent, string part)
        {
            int hash = part.LastIndexOf('#');
            int number = 1;
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                part = part.Substring(0, hash);
            }
            else
            {
                number = 1;
            }
            foreach (Transform child in parent)
            {
                if (child.name == part && --number == 0)
                {
                    return child;
                }
            }
            return null;
        }

        private static GameObject hovered;

        /// <summary>The pointer leaves the object it was over and enters this one, as the event system tells their handlers.</summary>
        public static void Hover(GameObject target, string path, TextWriter output)
        {
            if (target == null || !target.activeInHierarchy)
            {
                output.WriteLine((target == null ? "no such object: " : "not shown: ") + path);
                return;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            if (hovered != null && hovered != target)
            {
                foreach (IPointerExitHandler handler in hovered.GetComponents<IPointerExitHandler>())
                {
                    handler.OnPointerExit(eventData);
                }
            }
            hovered = target;
            foreach (IPointerEnterHandler handler in target.GetComponents<IPointerEnterHandler>())
            {
                handler.OnPointerEnter(eventData);
            }
        }

        /// <summary>Sets a slider's value, or types the text into an input field and ends the edit, as a user would.</summary>
        public static void Set(GameObject target, string path, string value, TextWriter output)
        {
            if (target == null || !target.activeInHierarchy)
            {
                output.WriteLine((target == null ? "no such object: " : "not shown: ") + path);
                return;
            }
            Slider slider = target.GetComponent<Slider>();
            TMPro.TMP_InputField tmpInput = target.GetComponent<TMPro.TMP_InputField>();
            InputField input = target.GetComponent<InputField>();
            if (slider != null)
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (tmpInput != null)
            {
                tmpInput.text = value;
                tmpInput.onEndEdit.Invoke(tmpInput.text);
            }
            else if (input != null)
            {
                input.text = value;
            }
            else
            {
                output.WriteLine("nothing to set: " + path);
            }
        }

        /// <summary>
        /// The object's pointer-click handlers (a Button invokes its onClick), as the event system would;
        /// an exception from a handler is logged, as the engine does, and the host goes on.
        /// </summary>
        public static void Click(GameObject target, string path, TextWriter output, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (target == null)
            {
                output.WriteLine("no such object: " + path);
                return;
            }
            if (!target.activeInHierarchy)
            {
                output.WriteLine("not shown: " + path);
                return;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.button = button;
            foreach (IPointerClickHandler handler in target.GetComponents<IPointerClickHandler>())
            {
                try
                {
                    handler.OnPointerClick(eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    output.WriteLine("click failed: " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        /// <summary>Prints the object and its children: name, "(inactive)", "(disabled)" for a button that can't be clicked, "(on)" for a toggle that is on, texts.</summary>
        public static void Show(GameObject target, TextWriter output, string indent)
        {
            string texts = "";
            foreach (TMPro.TMP_Text text in target.GetComponents<TMPro.TMP_Text>())
            {
                texts += " \"" + text.text + "\"";
            }
            foreach (Text text in target.GetComponents<Text>())
            {
                texts += " \"" + text.text + "\"";
            }
            string state = target.activeSelf ? "" : " (inactive)";
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null && !selectable.interactable)
            {
                state += " (disabled)";
            }
            Toggle toggle = target.GetComponent<Toggle>();
            if (toggle != null && toggle.isOn)
            {
                state += " (on)";
            }
            output.WriteLine(indent + target.name + state + texts);
            foreach (Transform child in target.transform)
            {
                Show(child.gameObject, output, indent + "  ");
            }
        }
    }
}
