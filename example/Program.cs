// The start: the host's part. Stands in for the engine's player: registers the scenes (built in code in
// Scenes.cs), loads MainMenu, then reads commands from standard input, one a line, and runs the game's frames.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Turns text command lines into Host calls and into reflective reads and writes on scene objects.
/// Start has to run once before the first Run.
/// </summary>
public static class Commands
{
    /// <summary>
    /// The invariant culture makes float.Parse in Run read "0.5" with a dot on any machine. Scenes
    /// are registered before MainMenu is loaded, so that name already has a builder. The mouse is
    /// centred and one frame is run, so the first scene has stepped once before any command
    /// arrives.
    /// </summary>
    public static void Start()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scenes.Register();
        Host.LoadFirstScene("MainMenu");
        Host.SetMouse(Screen.width / 2, Screen.height / 2);
        Host.RunFrames(1);
    }

    // Runs one command line; returns false once the game has quit.
    public static bool Run(string line)
    {
        // RemoveEmptyEntries keeps repeated spaces from producing empty words. A blank line or a
        // line starting with # does nothing and only reports whether the game has quit.
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return !Host.QuitRequested;
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            // Press advances one frame so the press is seen. Hold and release only change input
            // state and leave frame stepping to later commands.
            case "press": Host.Press(rest); Host.RunFrames(1); break;
            case "hold": Host.Hold(rest); break;
            case "release": Host.Release(rest); break;
            // The last word is the value and the words between form the axis name, so names with
            // spaces work: "axis Mouse X 0.5" sets "Mouse X" to 0.5.
            case "axis": Host.SetAxis(string.Join(" ", words[1..^1]), float.Parse(words[^1])); break;
            case "mouse": Host.SetMouse(float.Parse(words[1]), float.Parse(words[2])); break;
            case "wait": Host.Wait(float.Parse(words[1])); break;
            case "call": Member(words, false); break;
            case "set": Member(words, true); break;
            case "show": Show(rest); break;
            case "quit": Application.Quit(); break;
            default: Console.Error.WriteLine("Unknown command: " + words[0]); break;
        }
        return !Host.QuitRequested;
    }

    // The object's name is the longest run of leading words that names an object.
    static GameObject Target(string[] words, out int next)
    {
        // Tries the longest run of words first and drops one word each pass. For "call Old Man
        // Open", "Old Man Open" is tried, then "Old Man" matches and next is 3, the index of the
        // member name. If nothing matches, the loop ends with next at 1 and null is returned.
        for (next = words.Length; next > 1; next--)
        {
            var go = Host.Find(string.Join(" ", words[1..next]));
            if (go != null) return go;
        }
        Console.Error.WriteLine("No object named " + (words.Length > 1 ? words[1] : ""));
        return null;
    }

    static void Member(string[] words, bool set)
    {
        var go = Target(words, out int next);
        // A missing object or a missing member name ends the command quietly, apart from Target's
        // message.
        if (go == null || next >= words.Length) return;
        string name = words[next];
        // All words after the member name are joined into one argument, so a member gets at most
        // one parsed value. arg is null when nothing follows.
        string arg = next + 1 < words.Length ? string.Join(" ", words[(next + 1)..]) : null;
        try
        {
            // Components are tried in order, and the first one that has the member wins; later
            // components are not touched.
            foreach (var c in go.GetComponents<Component>())
            {
                var type = c.GetType();
                if (set)
                {
                    var field = type.GetField(name);
                    var property = type.GetProperty(name);
                    // A public field is preferred over a property of the same name. A component
                    // with neither, or with a read-only property, is skipped through continue.
                    if (field != null) field.SetValue(c, Parse(arg, field.FieldType));
                    else if (property != null && property.CanWrite) property.SetValue(c, Parse(arg, property.PropertyType));
                    else continue;
                    return;
                }
                // A method matches if it takes at least the given count of parameters (0 or 1) and
                // every further parameter is optional. For (bool a, float b = 1) and arg "true",
                // args becomes [true, 1]. Among overloads, the first one in GetMethods order that
                // fits is used.
                int given = arg == null ? 0 : 1;
                var method = type.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= given
                    && m.GetParameters().Skip(given).All(p => p.IsOptional));
                if (method == null) continue;
                var args = method.GetParameters().Select((p, i) => i < given ? Parse(arg, p.ParameterType) : p.DefaultValue).ToArray();
                // A method that returns an IEnumerator is started as a coroutine on its
                // MonoBehaviour, so it runs over later frames.
                if (method.Invoke(c, args) is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                return;
            }
            Console.Error.WriteLine("No component of " + go.name + " has " + name);
        }
        catch (Exception e)
        {
            // Reflection wraps exceptions thrown inside the invoked member, so the inner one is
            // printed to show the real cause.
            Console.Error.WriteLine(e is TargetInvocationException t ? t.InnerException : e);
        }
    }

    /// <summary>
    /// Strings pass through unchanged, enums parse by member name, and everything else goes through
    /// Convert with the invariant culture.
    /// </summary>
    static object Parse(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Prints the object's header, then each component with its public instance fields and its
    /// writable, non-indexed properties. Properties are shown only when declared in the assembly
    /// that holds Host, leaving out those declared on Object and Component.
    /// </summary>
    static void Show(string name)
    {
        var go = Host.Find(name);
        if (go == null) { Console.Error.WriteLine("No object named " + name); return; }
        Console.WriteLine(go.name + " (tag " + go.tag + ", layer " + go.layer + ", active " + go.activeSelf + ", position " + go.transform.position + ")");
        foreach (var c in go.GetComponents<Component>())
        {
            Console.WriteLine("  " + c.GetType().Name);
            // Each getter is wrapped in a Func, so values are read only when printed, one member
            // at a time. Fields are listed before properties.
            var fields = c.GetType().GetFields().Where(f => !f.IsStatic).Select(f => (f.Name, (Func<object>)(() => f.GetValue(c))));
            var properties = c.GetType().GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly == typeof(Host).Assembly
                && p.DeclaringType != typeof(UnityEngine.Object) && p.DeclaringType != typeof(Component)).Select(p => (p.Name, (Func<object>)(() => p.GetValue(c))));
            foreach (var (member, get) in fields.Concat(properties))
                Console.WriteLine("    " + member + ": " + Format(get()));
        }
    }

    /// <summary>
    /// Formats one value for Show and recurses into collections. Dictionary is checked before
    /// IEnumerable and string before IEnumerable, because both also match IEnumerable.
    /// </summary>
    static string Format(object value)
    {
        try
        {
            switch (value)
            {
                case null: return "null";
                // The engine object's bool conversion makes destroyed objects print as null rather
                // than by name.
                case UnityEngine.Object o: return o ? o.name : "null";
                case string s: return s;
                case IDictionary d: return "{" + string.Join(", ", d.Keys.Cast<object>().Select(k => k + ": " + Format(d[k]))) + "}";
                case IEnumerable e: return "[" + string.Join(", ", e.Cast<object>().Select(Format)) + "]";
                case Delegate _: return value.GetType().Name;
            }
            var type = value.GetType();
            // Serializable game types in the global namespace are printed as JSON. Primitives,
            // enums and namespaced types fall through to Convert.ToString.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsPrimitive && !type.IsEnum && type.Namespace == null) return JsonUtility.ToJson(value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            // Any failure while formatting, such as while enumerating or serializing, prints the
            // type name instead.
            return value.GetType().Name;
        }
    }
}

public static class Program
{
    /// <summary>
    /// Reads lines until standard input ends or Run reports that the game has quit.
    /// </summary>
    public static void Main()
    {
        Commands.Start();
        string line;
        // The loop body is empty; all the work happens in the condition.
        while ((line = Console.ReadLine()) != null && Commands.Run(line)) { }
    }
}
