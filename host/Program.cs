// The start of the game: what the Unity player does before and around the scripts. It sets the data folder,
// loads the first scene, runs frames and reads typed commands (see README.md).
using System;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Fixed length of one step; each Engine.Step advances the game by this much. Seconds divides
    /// by it, so 2 seconds make 60 frames.
    /// </summary>
    public const float Frame = 1.0f / 30.0f;

    public static int Main(string[] args)
    {
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Program");
        // Reads the arguments in flag/value pairs. A last flag with no value after it is ignored,
        // and a repeated --data keeps the later folder.
        for (int i = 0; i + 1 < args.Length; i++) {
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
        }
        // With no scoreboard address set, starts a local ScoreboardServer with the same page size
        // and points Scoreboard at it, so score requests have a target.
        if (string.IsNullOrEmpty(Scoreboard.BaseUrl)) {
            var server = new ScoreboardServer(Scoreboard.PageSize);
            server.Start();
            Scoreboard.BaseUrl = server.Url;
        }
        Start(data);
        string line;
        // QuitRequested is checked first, so no further line is read once a command has quit. A
        // null line, at end of input, also ends the loop.
        while (!Application.QuitRequested && (line = Console.ReadLine()) != null) {
            // An exception from a command is logged and the loop goes on to the next line.
            try {
                Console.Write(Run(line));
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
        return 0;
    }

    public static void Start(string data)
    {
        Directory.CreateDirectory(data);
        // Set before the first scene loads, because SaveData and Stats build their file paths from
        // persistentDataPath.
        Application.persistentDataPath = data;
        // Cleared so that a quit from an earlier run does not stop Frames at once.
        Application.QuitRequested = false;
        Engine.SceneLoader = Scenes.Load;
        Engine.LoadNow("MainMenu");
        // Three steps let the menu scene settle before the first command.
        Frames(3);
    }

    public static void Frames(int count)
    {
        // Stops early when a frame asks to quit.
        for (int i = 0; i < count && !Application.QuitRequested; i++) {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Looked up at every use, so it follows scene changes.
    /// </summary>
    static World World => UnityEngine.Object.FindObjectOfType<World>();

    // Runs one command; returns what it prints.
    public static string Run(string line)
    {
        // Splits into at most three parts: the command, the first argument, and the rest of the
        // line with its spaces kept. So "set Name some text" gives the value "some text".
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        // A performed action with a zero vector, shared by the button-like commands below.
        var context = new InputAction.CallbackContext(InputActionPhase.Performed, Vector2.zero);
        string result = "";
        switch (words[0]) {
            case "click":
                // Matches by object name among active, interactable buttons, and takes the first
                // one in scene order.
                var button = Active<Button>().FirstOrDefault(c => c.gameObject.name == Arg(words, 1) && c.interactable);
                if (button == null) return "No active button " + Arg(words, 1) + "\n";
                button.onClick.Invoke();
                break;
            case "set":
                result = Set(Arg(words, 1), Arg(words, 2));
                break;
            case "nav":
                // An unknown or missing word maps to zero and is rejected below.
                var direction = Arg(words, 1) switch { "up" => Vector2.up, "down" => Vector2.down, "left" => Vector2.left, "right" => Vector2.right, _ => Vector2.zero };
                if (direction == Vector2.zero) return "nav takes up, down, left or right\n";
                // The World's handler, then the UI input module's move event to the selection.
                World.OnNavigateAction(new InputAction.CallbackContext(InputActionPhase.Performed, direction));
                var move = new AxisEventData(EventSystem.current) { moveVector = direction, moveDir = Direction(direction) };
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, move, ExecuteEvents.moveHandler);
                break;
            case "submit":
                World.OnSubmitAction(context);
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                break;
            case "back": World.OnBackAction(context); break;
            case "pageleft": World.OnPageLeftAction(context); break;
            case "pageright": World.OnPageRightAction(context); break;
            case "secondary": World.OnMenuSecondary(context); break;
            case "tertiary": World.OnMenuTertiary(context); break;
            // Holds the slingshot's input in Started for the given time, then sets it back to
            // Waiting. For example, "hold 0.5" keeps it held for 15 frames, and 3 more frames
            // follow the release.
            case "hold":
                var slingshot = World.slingshot;
                slingshot.inputAction.SetPhase(InputActionPhase.Started);
                Frames(Seconds(words));
                slingshot.inputAction.SetPhase(InputActionPhase.Waiting);
                break;
            case "wait":
                Frames(Seconds(words));
                // Returns before the three settling frames that the other commands get.
                return "";
            case "show":
                return Show();
            case "focus":
                // bool.TryParse takes "true" or "false" in any letter case.
                if (!bool.TryParse(Arg(words, 1), out var focus)) return "focus takes true or false\n";
                Engine.Focus(focus);
                break;
            case "quit":
                Application.Quit();
                return "";
            default:
                return "Unknown command " + words[0] + "\n";
        }
        // Each command that breaks out of the switch runs three more frames, so its effects show
        // before the next command; the commands that return early skip this.
        Frames(3);
        return result;
    }

    /// <summary>
    /// x is tested before y; for the four axis vectors from nav, only one of them is nonzero.
    /// </summary>
    static MoveDirection Direction(Vector2 v) => v.x < 0 ? MoveDirection.Left : v.x > 0 ? MoveDirection.Right : v.y > 0 ? MoveDirection.Up : MoveDirection.Down;

    /// <summary>
    /// A missing argument reads as an empty string.
    /// </summary>
    static string Arg(string[] words, int index) => index < words.Length ? words[index] : "";

    /// <summary>
    /// The parse uses the invariant culture, and the frame count is rounded with a minimum of 1.
    /// For example, "2.5" gives 75 frames, and "0.01" gives 0.3, which rounds to 0 and so becomes
    /// 1. A missing or unparseable value also gives 1.
    /// </summary>
    static int Seconds(string[] words) =>
        float.TryParse(Arg(words, 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds)
            ? Mathf.Max(1, Mathf.RoundToInt(seconds / Frame)) : 1;

    /// <summary>
    /// All components of type T on scene objects that are active in the hierarchy, in scene order.
    /// </summary>
    static System.Collections.Generic.IEnumerable<T> Active<T>() where T : Component =>
        Engine.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>());

    static string Set(string name, string value)
    {
        // Dropdowns are tried first, then toggles, then input fields. The first control of a kind
        // with the given name decides the result.
        foreach (var dropdown in Active<TMP_Dropdown>().Where(c => c.gameObject.name == name)) {
            var index = dropdown.options.FindIndex(o => o.text.Equals(value, StringComparison.OrdinalIgnoreCase));
            // Matches option text without regard to case; if no option matches, the value is taken
            // as an index, as in "set Quality 2".
            if (index < 0 && !int.TryParse(value, out index)) return "No option " + value + " in " + name + "\n";
            dropdown.value = index;
            return "";
        }
        foreach (var toggle in Active<Toggle>().Where(c => c.gameObject.name == name)) {
            if (!bool.TryParse(value, out var on)) return "A toggle takes true or false\n";
            toggle.isOn = on;
            return "";
        }
        foreach (var field in Active<TMP_InputField>().Where(c => c.gameObject.name == name)) {
            field.text = value;
            // Invokes onEndEdit with the new text, so listeners react as if the player had
            // finished editing.
            field.onEndEdit.Invoke(field.text);
            return "";
        }
        return "No active dropdown, toggle or input field " + name + "\n";
    }

    // What the screen shows: texts, controls and the things in the park.
    public static string Show()
    {
        var text = new StringBuilder();
        // One line for each matching component, in scene order. Each component prints only under
        // the first case that matches it.
        foreach (var go in Engine.SceneObjects().Where(go => go.activeInHierarchy)) {
            foreach (var component in go.GetComponents<Component>()) {
                switch (component) {
                    case TextMeshProUGUI label when !string.IsNullOrEmpty(label.text):
                        // Newlines become " | ", so each entry stays on one line.
                        text.AppendLine("text " + go.name + ": " + label.text.Replace("\n", " | "));
                        break;
                    // Only partly filled images are listed, as a rounded percentage; for example,
                    // 0.456 prints as 46%.
                    case Image image when image.fillAmount < 1:
                        text.AppendLine("fill " + go.name + ": " + Mathf.RoundToInt(image.fillAmount * 100) + "%");
                        break;
                    case Button button:
                        text.AppendLine("button " + go.name + (button.interactable ? "" : " (disabled)"));
                        break;
                    case Toggle toggle:
                        text.AppendLine("toggle " + go.name + ": " + toggle.isOn.ToString().ToLower());
                        break;
                    case TMP_Dropdown dropdown:
                        var options = string.Join(", ", dropdown.options.Select(o => o.text));
                        // A value that is not an index of an option prints as empty text before
                        // the list.
                        text.AppendLine("dropdown " + go.name + ": " + (dropdown.value < dropdown.options.Count ? dropdown.options[dropdown.value].text : "") + " [" + options + "]");
                        break;
                    case TMP_InputField field:
                        text.AppendLine("input " + go.name + ": " + field.text);
                        break;
                    case Critter critter:
                        text.AppendLine("critter " + critter.type + " " + critter.State + " at " + Position(critter.transform));
                        break;
                    case Nut nut:
                        text.AppendLine("nut " + nut.type + " at " + Position(nut.transform));
                        break;
                    case Obstacle obstacle:
                        text.AppendLine("obstacle " + obstacle.type + " at " + Position(obstacle.transform));
                        break;
                    case Powerup powerup:
                        text.AppendLine("powerup " + powerup.type + " at " + Position(powerup.transform));
                        break;
                }
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// One decimal place in the invariant culture; for example, (2.04, -3) prints as "(2.0, -3.0)".
    /// </summary>
    static string Position(Transform transform) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", transform.position.x, transform.position.y);
}
