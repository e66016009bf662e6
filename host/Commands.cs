// The user's input lines, one a line: frames N, click NAME, hover NAME, press/release ACTION, pointer X Y, hit A B,
// enter A B, show NAME, quit.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Turns text lines into engine steps, simulated input, physics events and object dumps; one
    /// instance keeps the hovered element between lines, so hover lines act in pairs of leave and
    /// enter.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Gets every diagnostic line; a command that works writes nothing.
        /// </summary>
        private readonly TextWriter _out;
        /// <summary>
        /// The element the last hover line entered, or null; the next hover line sends it the exit
        /// event before replacing it.
        /// </summary>
        private GameObject _hovered;

        public Commands(TextWriter output)
        {
            _out = output;
        }

        /// <summary>
        /// Stops at end of input or at the first line that ends the session, returning 0 either
        /// way.
        /// </summary>
        public int Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line))
                {
                    break;
                }
            }
            return 0;
        }

        /// <summary>Carries out one line; false once the user quits.</summary>
        public bool Execute(string line)
        {
            // A null separator array splits on any whitespace, so "  pointer 10  20 " gives
            // ["pointer", "10", "20"].
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and comment lines keep the session going without output.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            switch (words[0])
            {
                case "frames":
                    // With no count one frame runs; zero or a negative count runs none, and a word
                    // that is not an integer makes int.Parse throw.
                    int count = words.Length > 1 ? int.Parse(words[1], CultureInfo.InvariantCulture) : 1;
                    for (int i = 0; i < count && !Application.quitRequested; i++)
                    {
                        PlayerLoop.Step();
                    }
                    break;
                case "click":
                    Click(Arg(words, 1));
                    break;
                case "hover":
                    Hover(Arg(words, 1));
                    break;
                case "press":
                case "release":
                    // Press and release share one path; only the command word decides the
                    // direction.
                    Press(Arg(words, 1), words[0] == "press");
                    break;
                case "pointer":
                    // A missing coordinate comes back from Arg as "", which float.Parse rejects
                    // with an exception.
                    Input.SetMousePosition(new Vector3(Number(Arg(words, 1)), Number(Arg(words, 2)), 0f));
                    break;
                case "hit":
                    Report(PhysicsEvents.Collide(Find(Arg(words, 1)), Find(Arg(words, 2))), line);
                    break;
                case "enter":
                    Report(PhysicsEvents.Trigger(Find(Arg(words, 1)), Find(Arg(words, 2))), line);
                    break;
                case "show":
                    // The rest of the line: a name may hold spaces (Main Camera).
                    Show(string.Join(" ", words.Skip(1)));
                    break;
                case "quit":
                    return false;
                default:
                    _out.WriteLine("unknown line: " + line);
                    break;
            }
            // Any command that lets a frame request quitting also ends Run here.
            return !Application.quitRequested;
        }

        /// <summary>
        /// Returns "" for a missing word, so lookups fail by name and get reported rather than
        /// going out of range.
        /// </summary>
        private static string Arg(string[] words, int index)
        {
            return words.Length > index ? words[index] : "";
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>A key or mouse button (KeyCode names: Space, F6, Mouse0 ...) goes to Input, an action to Rewired.</summary>
        private static void Press(string name, bool down)
        {
            // TryParse also accepts numeric text such as "999", so IsDefined sends such values on
            // to Rewired; "Space" goes to Input and "Jump" to Rewired.
            if (Enum.TryParse(name, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key))
            {
                Input.SetKey(key, down);
            }
            else if (down)
            {
                ReInput.StandIn.Press(name);
            }
            else
            {
                ReInput.StandIn.Release(name);
            }
        }

        private void Report(bool delivered, string line)
        {
            // Writes only when no event was delivered.
            if (!delivered)
            {
                _out.WriteLine("nothing to deliver: " + line);
            }
        }

        private void Click(string name)
        {
            // Names with '#' go through Find, which also sees inactive objects; plain names use
            // GameObject.Find, which sees only active ones.
            GameObject go = name.Contains('#') ? Find(name) : GameObject.Find(name);
            // A canvas that is switched off draws nothing, so nothing on it can be clicked.
            if (go == null || go.GetComponentsInParent<Canvas>().Any(c => !c.enabled) || !ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler))
            {
                // Reached when the object is missing, sits under any disabled canvas, or has no
                // click handler to run.
                _out.WriteLine("nothing to click: " + name);
            }
        }

        /// <summary>The pointer leaves the UI element it was over and enters the named one (none: it only leaves).</summary>
        private void Hover(string name)
        {
            ExecuteEvents.Execute(_hovered, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            // An empty name clears the hovered element, so only the exit event is sent.
            _hovered = name.Length == 0 ? null : name.Contains('#') ? Find(name) : GameObject.Find(name);
            // Reports both an unknown name and an object without an enter handler.
            if (name.Length > 0 && !ExecuteEvents.Execute(_hovered, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler))
            {
                _out.WriteLine("nothing to hover: " + name);
            }
        }

        /// <summary>The named GameObject, active ones first, inactive ones too; NAME#N is the Nth of that name, oldest first.</summary>
        public static GameObject Find(string name)
        {
            // LastIndexOf lets earlier '#' stay in the name, and hash > 0 keeps a leading '#'
            // literal; "Peg#2" gives name "Peg", n = 2.
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int n))
            {
                // Matches ordered by instance ID; n = 0 or more than the count yields null through
                // ElementAtOrDefault.
                return Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).Where(g => g.name == name.Substring(0, hash))
                    .OrderBy(g => g.GetInstanceID()).ElementAtOrDefault(n - 1);
            }
            // A suffix that is not a number, as in "A#b", falls through to this lookup of the
            // whole string.
            return GameObject.Find(name) ?? Object.FindObjectsOfType<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }

        private void Show(string name)
        {
            GameObject go = Find(name);
            if (go == null)
            {
                _out.WriteLine("no object " + name);
                return;
            }
            _out.WriteLine(go.name + (go.activeInHierarchy ? "" : " (inactive)"));
            foreach (Component c in go.GetComponents<Component>())
            {
                _out.WriteLine("  " + c.GetType().FullName);
                // DeclaredOnly on each level up to Component prints every inherited field once,
                // under the type that declares it.
                for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Skips fields whose names hold '<' and fields marked NonSerialized.
                        if (!f.Name.Contains("<") && !f.IsNotSerialized)
                        {
                            _out.WriteLine("    " + f.Name + " = " + Describe(f.GetValue(c)));
                        }
                    }
                }
            }
        }

        private static string Describe(object value)
        {
            switch (value)
            {
                case null:
                    return "null";
                case Object o:
                    // Unity's bool test on an Object also treats a destroyed one as "null".
                    return o ? o.name : "null";
                case string s:
                    return "\"" + s + "\"";
                case System.Collections.ICollection list:
                    // A three-item list prints as "List`1 (3)", not its contents.
                    return value.GetType().Name + " (" + list.Count + ")";
                default:
                    return value.ToString();
            }
        }
    }
}
