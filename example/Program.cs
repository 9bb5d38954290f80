// The start: does the host's part. It starts the backend stand-in on a free loopback port (unless
// --url names a backend; --app sets Config.APP_NAME, e.g. Structure; --config FIELD=value sets any
// Config field, e.g. ES3_SAVE=true), points Config.API_URL at it, builds the editor scene, runs the player loop
// and delivers the user's input read from standard input, one command a line:
//   event <object path> <Component> <method> [argument]   a UI event, as a scene's UnityEvent holds it
//   press <object path>                                   a click on a UI button (its onClick), if shown
//   click <object path>                                   a click on an object in the view
//   select [object path]                                  a model picked with the selection gizmo of the view (none: cleared)
//   type <object path> <text>                             text typed into an input field (it gets the focus), if shown
//   key <KeyCode> [down|up]                               a key pressed and released (or held down / let go)
//   mouse <x> <y> [down|up]                               the pointer moved to screen pixels (left button pressed / released)
//   scroll <amount>                                       the mouse wheel turned for one frame
//   touch <x> <y> <dx> <dy> ...                           fingers at screen pixels moved by (dx, dy) for one frame
//   file <path> | file cancel                             the file chosen in the next file dialog
//   page <message>                                        a message from the in-app browser's page (its bridge's onJSCallback)
//   list <object path>                                    prints the active children and their texts
//   frames <n>                                            runs n frames
//   quit
// Debug output goes to standard output. Object paths are names from a root, e.g. Canvas/LoginPanel/User.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string url = null, data = Path.Combine(Path.GetTempPath(), "planner-example");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--url") url = args[i + 1];
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--app") Config.APP_NAME = args[i + 1];
            if (args[i] == "--config") SetConfig(args[i + 1]);
        }
        using (var backend = url == null ? Backend.BackendServer.Start() : null)
        {
            Config.API_URL = url ?? backend.ApiUrl;
            EngineHost.Reset(data);
            // Screenshots go to the desktop: here the Desktop folder of the data folder.
            Environment.SetEnvironmentVariable("HOME", data);
            Directory.CreateDirectory(Path.Combine(data, "Desktop"));
            EditorScene.Build();
            Settle();
            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                if (line.Trim() == "quit") break;
                try { Run(line.Trim()); }
                catch (Exception e) { Console.WriteLine("> error: " + e.Message); }
                Settle();
            }
        }
        return 0;
    }

    /// <summary>Sets a Config field from FIELD=value, e.g. ES3_SAVE=true or MEASURE_SYSTEM=0.</summary>
    static void SetConfig(string setting)
    {
        var parts = setting.Split('=', 2);
        var field = typeof(Config).GetField(parts[0]) ?? throw new ArgumentException("no Config field " + parts[0]);
        field.SetValue(null, Argument(parts.Length > 1 ? parts[1] : "", field.FieldType));
    }

    /// <summary>Runs frames until no request has been pending for a few frames.</summary>
    static void Settle()
    {
        int quiet = 0;
        for (int i = 0; i < 3000 && quiet < 10; i++)
        {
            EngineHost.Frame();
            quiet = EngineHost.PendingRequests == 0 ? quiet + 1 : 0;
            if (quiet == 0) System.Threading.Thread.Sleep(2);
        }
    }

    static GameObject Object(string path) => EngineHost.FindPath(path) ?? throw new ArgumentException("no object " + path);

    /// <summary>An object the user sees: one inactive in the hierarchy can't be clicked or typed into.</summary>
    static GameObject Shown(string path) => Object(path).activeInHierarchy ? Object(path) : throw new ArgumentException("hidden " + path);

    static void Run(string line)
    {
        var parts = line.Split(' ');
        string rest(int from) => string.Join(" ", parts.Skip(from));
        switch (parts[0])
        {
            case "event":
                var component = Object(parts[1]).GetComponents<Component>().First(c => c.GetType().Name == parts[2]);
                var method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .First(m => m.Name == parts[3] && m.GetParameters().Length == (parts.Length > 4 ? 1 : 0));
                method.Invoke(component, parts.Length > 4 ? new[] { Argument(rest(4), method.GetParameters()[0].ParameterType) } : new object[0]);
                break;
            case "press": Shown(rest(1)).GetComponent<Button>().onClick.Invoke(); break;
            case "click": EngineHost.ClickObject(Object(rest(1))); break;
            case "select":
                var gizmo = Camera.main.GetComponent<RuntimeGizmos.TransformGizmo>();
                gizmo.ClearTargets();
                if (parts.Length > 1) gizmo.AddTarget(Object(rest(1)).transform);
                break;
            case "type":
                var field = Shown(parts[1]).GetComponent<InputField>();
                field.ActivateInputField();
                field.text = rest(2);
                break;
            case "key":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1]);
                if (parts.Length > 2) EngineHost.SetKey(key, parts[2] == "down"); else EngineHost.PressKey(key);
                break;
            case "mouse":
                EngineHost.SetMousePosition(new Vector3(Number(parts[1]), Number(parts[2])));
                if (parts.Length > 3) EngineHost.SetMouseButton(0, parts[3] == "down");
                break;
            case "scroll": EngineHost.SetScroll(Number(parts[1])); break;
            case "touch":
                EngineHost.SetTouches(Enumerable.Range(0, (parts.Length - 1) / 4).Select(i => new Touch
                {
                    fingerId = i,
                    position = new Vector2(Number(parts[1 + 4 * i]), Number(parts[2 + 4 * i])),
                    deltaPosition = new Vector2(Number(parts[3 + 4 * i]), Number(parts[4 + 4 * i]))
                }).ToArray());
                EngineHost.Frame();
                EngineHost.SetTouches();
                break;
            case "file":
                var choice = parts[1] == "cancel" ? null : new[] { rest(1) };
                SFB.StandaloneFileBrowser.HostChoice = choice;
                SimpleFileBrowser.FileBrowser.HostChoice = choice;
                break;
            case "page": UnityEngine.Object.FindObjectOfType<InAppBrowserBridge>().onJSCallback.Invoke(rest(1)); break;
            case "list":
                foreach (Transform child in Object(rest(1)).transform)
                    if (child.gameObject.activeSelf)
                        Console.WriteLine("> " + child.name + ": " + string.Join(" | ", child.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != "")));
                break;
            case "frames": EngineHost.Frames(int.Parse(parts[1])); break;
            default: throw new ArgumentException("unknown command " + parts[0]);
        }
    }

    static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    static object Argument(string text, Type type)
    {
        if (type == typeof(GameObject)) return Object(text);
        if (typeof(Component).IsAssignableFrom(type)) return Object(text).GetComponent(type);
        return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
