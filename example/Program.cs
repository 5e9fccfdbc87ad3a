// The start: does the Unity player's part for the game (paths, settings, the stand-in server, scenes, frames) and reads typed commands.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        int at = Array.IndexOf(args, "--data");
        var data = Path.GetFullPath(at >= 0 && at + 1 < args.Length ? args[at + 1] : "data");
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        if (Environment.GetEnvironmentVariable("GAME_SERVER") == null) StartServer(data);
        Scenes.Register();
        SceneManager.LoadScene("Start");
        Player.Frame();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            var rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "show": Show(); break;
                    case "call": Call(rest); break;
                    case "press": Press(rest); break;
                    case "type": Type(rest); break;
                    case "click": Click(rest); break;
                    case "key": Input.Press(Enum.Parse<KeyCode>(rest, true)); Player.Frame(); break;
                    case "wait": Wait(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                    case "pause": Player.Pause(true); break;
                    case "resume": Player.Pause(false); break;
                    case "quit": stopServer(); Environment.Exit(0); break;
                    default: Console.WriteLine("commands: show, call Type.Method [args], press Name, type Name text, click X Y, key Name, wait S, pause, resume, quit"); break;
                }
            }
            catch (Exception e) { Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e)); }
        }
        stopServer();
        Environment.Exit(0);
    }

    /// <summary>What quit runs: stops the in-process server, which saves its players.</summary>
    static Action stopServer = () => { };

    /// <summary>The stand-in server in-process on a free loopback port; the two settings point the game at it.</summary>
    static void StartServer(string data)
    {
        var server = new GameServer.Server(Path.Combine(data, "server"));
        server.Start();
        stopServer = server.Stop;
        Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1:" + server.Port);
        Environment.SetEnvironmentVariable("GAME_ASSETS", server.AssetsUrl);
    }

    /// <summary>S seconds of frames, at 60 frames a second of real time, so that the network keeps pace.</summary>
    static void Wait(float seconds)
    {
        var clock = Stopwatch.StartNew();
        for (int i = 1; i <= Math.Round(seconds * 60); i++)
        {
            Player.Frame();
            var ahead = i * 1000 / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0) System.Threading.Thread.Sleep((int)ahead);
        }
    }

    /// <summary>The stand-in renderer: the active scene, then each active object's text, whether it holds a Button, and a running loading indicator.</summary>
    static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (var root in GameObject.all.Where(g => g.transform.parent == null).ToArray()) Show(root, "");
    }

    static void Show(GameObject go, string path)
    {
        if (!go.activeSelf) return;
        path += "/" + go.name;
        var text = go.components.OfType<Text>().Where(t => t.enabled).Select(t => t.text)
            .Concat(go.components.OfType<TMP_Text>().Where(t => t.enabled).Select(t => t.text))
            .Concat(go.components.OfType<InputField>().Select(f => f.text))
            .Concat(go.components.OfType<TMP_InputField>().Select(f => f.text)).FirstOrDefault(t => t.Length > 0);
        var button = go.components.OfType<Button>().FirstOrDefault();
        var loading = go.components.OfType<LoadingIndicator>().Any();
        if (text != null || button != null || loading)
            Console.WriteLine(path + (text != null ? ": " + text.Replace("\n", " / ") : "") + (button == null ? "" : button.interactable ? " [button]" : " [button, off]") + (loading ? " [loading]" : ""));
        foreach (var child in go.transform.children.ToArray()) Show(child.gameObject, path);
    }

    /// <summary>A button wired in the inspector: the public method on the newest live component of that type (Type#n: the n-th); an argument for a
    /// GameObject or component parameter names the active object.</summary>
    static void Call(string rest)
    {
        var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var name = words[0].Split('.');
        var nth = name[0].Split('#');
        var live = GameObject.all.SelectMany(g => g.components).Where(c => c.GetType().Name == nth[0] || c.GetType().FullName == nth[0]);
        var component = nth.Length > 1 ? live.ElementAtOrDefault(int.Parse(nth[1]) - 1) : live.LastOrDefault();
        if (component == null) { Console.WriteLine("no live " + name[0]); return; }
        var methods = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name[1]).ToArray();
        var given = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
        var method = methods.FirstOrDefault(m => m.GetParameters().Length == given.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 1);
        if (method == null) { Console.WriteLine("no method " + rest); return; }
        var parameters = method.GetParameters();
        if (parameters.Length == 1 && given.Length > 1) given = new[] { words[1] };
        method.Invoke(component, parameters.Select((p, i) => i < given.Length ? Convert(given[i], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray());
    }

    static object Convert(string value, System.Type type) =>
        type == typeof(GameObject) ? Named(value) :
        typeof(Component).IsAssignableFrom(type) ? Named(value)?.components.FirstOrDefault(type.IsInstanceOfType) :
        type.IsEnum ? Enum.Parse(type, value, true) :
        System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

    /// <summary>The newest active object of that name, or with "Name n" the n-th of them in the order they were made.</summary>
    static GameObject Named(string name)
    {
        int at = name.LastIndexOf(' '), n = 0;
        if (at > 0 && int.TryParse(name.Substring(at + 1), out n)) name = name.Substring(0, at);
        var all = GameObject.all.Where(g => g.name == name && g.activeInHierarchy);
        return n > 0 ? all.ElementAtOrDefault(n - 1) : all.LastOrDefault();
    }

    /// <summary>A button wired in code: its onClick, or the click entries of an EventTrigger.</summary>
    static void Press(string name)
    {
        var go = Named(name);
        var button = go?.components.OfType<Button>().FirstOrDefault();
        var trigger = go?.components.OfType<UnityEngine.EventSystems.EventTrigger>().FirstOrDefault();
        if (button == null && trigger != null)
            foreach (var entry in trigger.triggers.Where(e => e.eventID == UnityEngine.EventSystems.EventTriggerType.PointerClick).ToArray()) entry.callback.Invoke(null);
        else if (button == null) Console.WriteLine("no button " + name);
        else if (!button.interactable || !button.enabled) Console.WriteLine("button " + name + " is off");
        else button.onClick.Invoke();
    }

    /// <summary>A tap at that screen point: down in one frame, up in the next.</summary>
    static void Click(string rest)
    {
        var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        Input.Tap(new Vector2(xy[0], xy[1]));
        Player.Frame();
        Player.Frame();
    }

    /// <summary>Typing into a field: its text, and focus, which the game sees from the next frame on.</summary>
    static void Type(string rest)
    {
        var words = rest.Split(' ', 2);
        var go = Named(words[0]);
        var text = words.Length > 1 ? words[1] : "";
        var field = go?.components.OfType<InputField>().FirstOrDefault();
        var tmpField = go?.components.OfType<TMP_InputField>().FirstOrDefault();
        if (field != null) { field.text = text; field.isFocused = true; }
        else if (tmpField != null) { tmpField.text = text; tmpField.isFocused = true; }
        else Console.WriteLine("no input field " + words[0]);
        Player.Frame();
    }
}
