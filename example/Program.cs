/*
 * Runs the game from the console. Main picks a data folder, boots through Start, then feeds each
 * input line to Run until input ends or Host stops running. An exception from one command is
 * printed and the next line is still read. Run splits a line into words and then does one of three
 * things: it advances frames, drives input actions and devices, or acts on a UI element located by
 * Find. Show prints a text picture of the views and the scene tree. Frames pass only through
 * Host.Step, which wait, tap, click and select call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The start: registers the assets and scenes, boots the game on the stand-in and plays it from
    /// typed commands, one a line (see README.md). The end of input quits.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The first argument, if given, is the data folder. Otherwise the folder is
            // ninja-platformer inside the user's local application data folder.
            var dataPath = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ninja-platformer");
            Directory.CreateDirectory(dataPath);
            Start(dataPath);
            string line;
            // Host.Running is tested before each read. After a quit command, the loop ends without
            // waiting for another line.
            while (Host.Running && (line = Console.ReadLine()) != null)
            {
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
            // Quit is called here only when input ran out while the game was still running. This
            // avoids quitting twice after a quit command.
            if (Host.Running) Host.Quit();
        }

        /// <summary>
        /// Boots the game: the BeforeSceneLoad managers, then the menu scene.
        /// </summary>
        internal static void Start(string dataPath)
        {
            // The order matters. Reset clears the host, Register supplies the manager prefabs and
            // scene builders, and Boot starts the managers. The single Step then runs the first
            // frame.
            Host.Reset(dataPath);
            Assets.Register();
            Host.Boot(typeof(GameManager).Assembly);
            Host.Step();
        }

        internal static void Run(string line)
        {
            // Empty entries are dropped, so extra spaces between words are harmless.
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with # are skipped, which allows comments in a
            // command script.
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            // Numbers are parsed in the invariant culture, so "0.5" is read the same in every
            // locale. A missing word throws, and Main catches it.
            float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            // The target name is every word after the command. "click Next Level" gives "Next
            // Level".
            var name = string.Join(" ", words.Skip(1));
            // A third word "pad" sends the press through the current gamepad, as in "press Jump
            // pad". In every other case the device is null.
            var device = words.Length > 2 && words[2] == "pad" ? Gamepad.current : null;
            switch (words[0])
            {
                case "wait":
                    // "wait 60" runs 60 frames, and plain "wait" runs one.
                    Host.Step(words.Length > 1 ? int.Parse(words[1]) : 1);
                    break;
                case "press":
                    Assets.Action(words[1]).action.Press(device);
                    break;
                case "release":
                    Assets.Action(words[1]).action.Release();
                    break;
                // The action is held for exactly one frame before it is released.
                case "tap":
                    Assets.Action(words[1]).action.Press(device);
                    Host.Step();
                    Assets.Action(words[1]).action.Release();
                    break;
                case "move":
                case "aim":
                    var stick = new Vector2(F(1), F(2));
                    // The action gets the value whether or not a pad is connected. For example,
                    // "move 1 0" pushes right.
                    Assets.Action(words[0] == "move" ? "Move" : "Aim").action.SetValue(stick, Gamepad.current);
                    // When a pad is connected, its stick is set too. Code reading the device
                    // directly then sees the same value as code reading the action.
                    if (Gamepad.current != null) (words[0] == "move" ? Gamepad.current.leftStick : Gamepad.current.rightStick).value = stick;
                    break;
                case "pad":
                    Gamepad.Connect();
                    break;
                case "mouse":
                    Mouse.current.Move(new Vector2(F(1), F(2)));
                    break;
                case "click":
                    var button = Find<Button>(name);
                    if (button == null) Console.WriteLine($"No active button {name}");
                    else
                    {
                        // The mouse click comes first, then the button's click. One frame then
                        // runs before the next command.
                        Mouse.current.Click();
                        button.Click();
                        Host.Step();
                    }
                    break;
                case "select":
                    var selectable = Find<Selectable>(name);
                    if (selectable == null) Console.WriteLine($"No active selectable {name}");
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                        Host.Step();
                    }
                    break;
                case "hover":
                    // "hover" with no name passes null, which clears the hover. An unknown name
                    // prints a message and leaves the hover as it was.
                    var element = name == "" ? null : Find<Selectable>(name);
                    if (element == null && name != "") Console.WriteLine($"No active selectable {name}");
                    else EventSystem.current.Hover(element?.gameObject);
                    break;
                case "slide":
                    // The last word is the value and the words before it are the name. "slide
                    // SettingsMenuView/MusicVolume 0.5" sets that slider to 0.5.
                    var slider = Find<Slider>(string.Join(" ", words.Skip(1).SkipLast(1)));
                    if (slider == null) Console.WriteLine("No active slider");
                    else slider.value = F(words.Length - 1);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Host.Quit();
                    break;
                default:
                    Console.WriteLine($"Unknown command: {line}");
                    break;
            }
        }

        /// <summary>
        /// The active component whose object, or the label beside it, has the name; "Parent/Name"
        /// takes only one whose parent has the parent's name or label.
        /// </summary>
        private static T Find<T>(string name) where T : Component
        {
            var path = name.Split('/');
            // With "Parent/Name", only components whose parent object matches the first part are
            // kept. "PauseMenuView/Restart" skips the Restart button under DiedMenuView. Any
            // middle parts of a longer path are ignored.
            var live = Engine.Live<T>().Where(c => path.Length == 1 || Labelled(c.transform.parent, path[0])).ToList();
            name = path[^1];
            // Matches by the object's own name or its own text are tried across the whole list
            // first. Only if none match is a label on a child accepted.
            return live.FirstOrDefault(c => c.gameObject.name == name || c.GetComponent<TMP_Text>()?.text == name)
                ?? live.FirstOrDefault(c => Labelled(c, name));
        }

        /// <summary>
        /// The child-text search includes the object's own texts. A null parent, such as on a root
        /// object, never matches.
        /// </summary>
        private static bool Labelled(Component c, string name) =>
            c != null && (c.name == name || c.GetComponentsInChildren<TMP_Text>().Any(t => t.text == name));

        /// <summary>
        /// White is printed as nothing, so only tinted elements show a colour.
        /// </summary>
        private static string Colour(Color c) => c.Equals(Color.white) ? "" : $" colour {c}";

        private static string Rotation(Transform t)
        {
            var z = t.rotation.eulerAngles.z;
            // Angles above 180 are turned negative, so 350 prints as -10.
            if (z > 180f) z -= 360f;
            // Turns smaller than 0.05 degrees are omitted. Others print with at most one decimal.
            return Math.Abs(z) < 0.05f ? "" : $" rotation {z:0.#}";
        }

        /// <summary>
        /// Prints the cursor, every active view with its texts and images, then each active scene object
        /// and its children with position, rotation, renderer, health, move state, Animator bools and label.
        /// </summary>
        internal static void Show()
        {
            Console.WriteLine($"-- scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, time scale {Time.timeScale}, cursor {(Cursor.visible ? "shown" : "hidden")} {Cursor.lockState}");
            // These are the mixer's raw float values, shown in decibels.
            Console.WriteLine($"-- mixer dB: master {Assets.Mixer.GetFloat("MasterVolume"):0.##}, sfx {Assets.Mixer.GetFloat("SFXVolume"):0.##}, music {Assets.Mixer.GetFloat("MusicVolume"):0.##}");
            foreach (var view in Engine.Live<AView>())
            {
                Console.WriteLine($"[{view.name}]");
                // Only enabled graphics are listed. Texts that are empty or belong to a button are
                // skipped, because buttons get their own line below.
                foreach (var graphic in view.GetComponentsInChildren<Graphic>().Where(g => g.enabled))
                {
                    if (graphic is not TMP_Text text)
                        Console.WriteLine($"  {graphic.name}: sprite {((Image)graphic).sprite?.name}{Colour(graphic.color)}{Rotation(graphic.transform)}");
                    else if (text.text != "" && text.GetComponent<Button>() == null)
                        Console.WriteLine($"  {text.name}: \"{text.text}\"{(text.fontStyle == FontStyles.Strikethrough ? " struck" : "")}{Colour(text.color)}");
                }
                foreach (var button in view.GetComponentsInChildren<Button>())
                    Console.WriteLine($"  button {button.name}{(button.interactable ? "" : " (disabled)")}");
                foreach (var slider in view.GetComponentsInChildren<Slider>())
                    Console.WriteLine($"  slider {slider.name}: {slider.value:0.###}");
            }
            // Only active root objects without a RectTransform start a tree here. Objects with a
            // RectTransform are left out of the tree.
            foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy && g.transform is not RectTransform && g.transform.parent == null))
                ShowObject(go, "");
        }

        private static void ShowObject(GameObject go, string indent)
        {
            // The position is cast to Vector2, so z is not printed.
            var line = $"{indent}{go.name} {(Vector2)go.transform.position}{Rotation(go.transform)}";
            var sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null) line += $" sprite {sprite.sprite?.name}{Colour(sprite.color)}";
            // The wind value is read from the material of the SpriteRenderer found above.
            if (go.GetComponent<Wind.WindController>() != null) line += $" wind {sprite.material.GetFloat(Shader.PropertyToID("_ExternalInfluence")):0.###}";
            var health = go.GetComponent<HealthSystem>();
            if (health != null) line += $" health {health.Health}/{health.MaxHealth}";
            var movement = go.GetComponent<PlayerMovementController>();
            if (movement != null) line += $" state {movement.currentMoveState?.GetType().Name}";
            var animator = go.GetComponent<Animator>();
            // Only the Animator bools that are currently true are listed, joined by commas.
            if (animator != null) line += " bools " + string.Join(",", animator.Bools.Where(b => b.Value).Select(b => b.Key));
            var skeleton = go.GetComponent<Spine.Unity.SkeletonAnimation>();
            if (skeleton != null) line += " anim " + string.Join(",", skeleton.AnimationState.Playing.Values);
            var lineRenderer = go.GetComponent<LineRenderer>();
            if (lineRenderer != null && lineRenderer.enabled) line += $" line {string.Join(" ", lineRenderer.positions.Select(p => (Vector2)p))}{Colour(lineRenderer.startColor)}";
            var label = go.GetComponent<TMP_Text>();
            if (label != null) line += $" label \"{label.text}\"{(label.enabled ? "" : " hidden")}";
            Console.WriteLine(line);
            // Inactive children are skipped, and each level of depth adds two spaces of indent.
            foreach (Transform child in go.transform)
                if (child.gameObject.activeInHierarchy)
                    ShowObject(child.gameObject, indent + "  ");
        }
    }
}
