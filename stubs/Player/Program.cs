// Stand-in for the host that Unity's player would be: it builds scene 0 and runs frames, reading console commands
// (add, call, set, key, mouse, wait, show, quit) from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>The host never grants a purchase: the game's own grant, reached only after the store's answer.</summary>
    private static readonly string[] Refused = { "PremiumAccountController.PurchasePremiumAccount" };

    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    public static void Main()
    {
        Type launcher = Wiring.FindType("Launcher");
        if (launcher != null) Wiring.Add(launcher);
        Engine.Step();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Engine.Print("> " + line);
            try
            {
                if (!Execute(line)) break;
            }
            catch (Exception e)
            {
                Engine.Print("Exception: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
            }
        }
    }

    /// <summary>Runs one console command (a call is followed by one frame); false on quit.</summary>
    public static bool Execute(string line)
    {
        string[] words = Split(line);
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "add":
                Type type = Wiring.FindType(words[1]) ?? throw new ArgumentException("No type " + words[1]);
                Wiring.Add(type, words.Length > 2 ? FindObject(words[2]).transform : null);
                return true;
            case "call":
                Call(words[1], words[2], words.Skip(3).ToArray());
                break;
            case "set":
                Set(words[1], words[2], string.Join(" ", words.Skip(3)));
                return true;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                return true;
            case "mouse":
                Input.SetMouse(words[1], float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture));
                return true;
            case "show":
                if (words.Length > 1) Show(FindObject(words[1]), "");
                else foreach (GameObject root in Engine.SceneRoots) Show(root, "");
                foreach (string label in Engine.GuiLabels) Engine.Print("GUI.Label: " + label);
                return true;
            default:
                throw new ArgumentException("Unknown command " + words[0]);
        }
        Engine.Step();
        return true;
    }

    private static string[] Split(string line)
    {
        var words = new List<string>();
        for (int i = 0; i < line.Length;)
        {
            if (line[i] == ' ') { i++; continue; }
            if (line[i] == '"' || line[i] == '\'')
            {
                int end = line.IndexOf(line[i], i + 1);
                if (end < 0) end = line.Length;
                words.Add(line.Substring(i + 1, end - i - 1));
                i = end + 1;
                continue;
            }
            int stop = line.IndexOf(' ', i);
            if (stop < 0) stop = line.Length;
            words.Add(line.Substring(i, stop - i));
            i = stop;
        }
        return words.ToArray();
    }

    /// <summary>An object by its name, or the first live component of a type by the type's name.</summary>
    private static GameObject FindObject(string name)
    {
        List<GameObject> all = Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).ToList();
        GameObject found = all.FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? all.FirstOrDefault(g => g.name == name);
        if (found != null) return found;
        Type type = Wiring.FindType(name);
        found = type == null ? null : all.FirstOrDefault(g => g.GetComponent(type) != null && g.activeInHierarchy) ?? all.FirstOrDefault(g => g.GetComponent(type) != null);
        return found ?? throw new ArgumentException("No object " + name);
    }

    private static IEnumerable<object> Targets(string name, Type type)
    {
        GameObject go;
        try
        {
            go = FindObject(name);
        }
        catch (ArgumentException)
        {
            if (type != null && type.Assembly == typeof(Program).Assembly) return new object[] { null };
            throw;
        }
        return type != null && go.GetComponent(type) != null ? new object[] { go.GetComponent(type) }.Concat(go.components()) : go.components();
    }

    private static IEnumerable<object> components(this GameObject go)
    {
        return go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go);
    }

    private static void Call(string objectName, string methodName, string[] args)
    {
        Type named = Wiring.FindType(objectName);
        foreach (object target in Targets(objectName, named))
        {
            Type type = named != null && (target == null || named.IsInstanceOfType(target)) ? named : target.GetType();
            MethodInfo method = type.GetMethods(Members).FirstOrDefault(m => m.Name == methodName && !(m.IsSpecialName && !m.IsPublic) && !Refused.Contains(m.DeclaringType.Name + "." + m.Name) && m.GetParameters().Count(p => !p.IsOptional && !typeof(Delegate).IsAssignableFrom(p.ParameterType)) <= args.Length && m.GetParameters().Length >= args.Length && (target != null || m.IsStatic));
            if (method == null) continue;
            ParameterInfo[] ps = method.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? ConvertArg(args[i], p.ParameterType) : typeof(Delegate).IsAssignableFrom(p.ParameterType) ? Callback(p.ParameterType, p.Name) : p.DefaultValue).ToArray();
            object result = method.Invoke(method.IsStatic ? null : target, values);
            if (method.ReturnType != typeof(void)) Engine.Print(methodName + " returned " + Describe(result));
            return;
        }
        throw new ArgumentException("No method " + methodName + " with " + args.Length + " arguments on " + objectName);
    }

    private static void Set(string objectName, string memberName, string value)
    {
        foreach (object target in Targets(objectName, Wiring.FindType(objectName)))
        {
            if (target == null) continue;
            Type type = target.GetType();
            FieldInfo field = type.GetField(memberName, Members);
            if (field != null && !field.IsStatic && (field.IsPublic || field.IsDefined(typeof(SerializeField)))) { field.SetValue(target, ConvertArg(value, field.FieldType)); return; }
            PropertyInfo property = type.GetProperty(memberName, Members);
            if (property != null && property.GetSetMethod() != null) { property.SetValue(target, ConvertArg(value, property.PropertyType)); return; }
        }
        throw new ArgumentException("No field or property " + memberName + " on " + objectName);
    }

    private static object ConvertArg(string text, Type type)
    {
        if (text == "null") return null;
        if (typeof(Delegate).IsAssignableFrom(type)) return Callback(type, text);
        if (type.IsEnum) return Enum.Parse(type, text, true);
        if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            object[] items = text.Length == 0 ? new object[0] : text.Split(',').Select(item => ConvertArg(item.Trim(), element)).ToArray();
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (object item in items) list.Add(item);
            if (!type.IsArray) return list;
            Array array = Array.CreateInstance(element, items.Length);
            list.CopyTo(array, 0);
            return array;
        }
        if (type.IsAssignableFrom(typeof(Dictionary<string, object>)))
        {
            var dictionary = new Dictionary<string, object>();
            foreach (var p in System.Text.Json.JsonDocument.Parse(text).RootElement.EnumerateObject())
                dictionary[p.Name] = p.Value.ValueKind == System.Text.Json.JsonValueKind.String ? p.Value.GetString()
                    : p.Value.ValueKind == System.Text.Json.JsonValueKind.Number ? (p.Value.TryGetInt64(out long l) ? l : (object)p.Value.GetDouble())
                    : (object)(p.Value.ValueKind == System.Text.Json.JsonValueKind.True);
            return dictionary;
        }
        if (type == typeof(Vector3) || type == typeof(Vector2))
        {
            float[] f = text.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return type == typeof(Vector2) ? (object)new Vector2(f[0], f[1]) : new Vector3(f[0], f[1], f[2]);
        }
        if (type == typeof(GameObject)) return FindObject(text);
        if (typeof(Component).IsAssignableFrom(type)) return FindObject(text).GetComponent(type);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A delegate that prints its arguments when it is called.</summary>
    private static Delegate Callback(Type delegateType, string name)
    {
        MethodInfo invoke = delegateType.GetMethod("Invoke");
        var parameters = invoke.GetParameters().Select(p => System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        var print = typeof(Program).GetMethod(nameof(PrintCallback), BindingFlags.NonPublic | BindingFlags.Static);
        var array = System.Linq.Expressions.Expression.NewArrayInit(typeof(object), parameters.Select(p => System.Linq.Expressions.Expression.Convert(p, typeof(object))));
        System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Call(print, System.Linq.Expressions.Expression.Constant(name), array);
        if (invoke.ReturnType != typeof(void)) body = System.Linq.Expressions.Expression.Block(body, System.Linq.Expressions.Expression.Default(invoke.ReturnType));
        return System.Linq.Expressions.Expression.Lambda(delegateType, body, parameters).Compile();
    }

    private static void PrintCallback(string name, object[] args)
    {
        Engine.Print("callback " + name + "(" + string.Join(", ", args.Select(Describe)) + ")");
    }

    private static string Describe(object value)
    {
        if (value == null) return "null";
        if (value is string s) return "\"" + s + "\"";
        if (value is System.Collections.IDictionary d)
        {
            var items = new List<string>();
            foreach (System.Collections.DictionaryEntry e in d) items.Add(e.Key + ": " + Describe(e.Value));
            return "{" + string.Join(", ", items) + "}";
        }
        if (value is System.Collections.IEnumerable list && !(value is Transform)) return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static void Show(GameObject go, string indent)
    {
        var parts = new List<string>();
        foreach (Component c in go.components())
        {
            if (c is Transform) continue;
            string part = c.GetType().Name;
            if (c is Behaviour b && !b.enabled) part += " (disabled)";
            if (c is Text t) part += " \"" + t.text + "\"";
            if (c is InputField f) part += " \"" + f.text + "\"";
            if (c is Toggle tg) part += " isOn=" + tg.isOn;
            if (c is Slider sl) part += " value=" + sl.value.ToString("0.###", CultureInfo.InvariantCulture);
            if (c is Selectable s) part += s.interactable ? "" : " not interactable";
            if (c is Scrollbar sb) part += " value=" + sb.value.ToString("0.###", CultureInfo.InvariantCulture);
            if (c is Graphic g && g.color != Color.white) part += " " + g.color;
            if (c is Renderer r && r.material.GetColor("_TintColor") != Color.white) part += " tint " + r.material.GetColor("_TintColor");
            if (c is Animation an && an.playing != null) part += " playing " + an.playing;
            if (c is Animator am && am.triggers.Count > 0) part += " triggers " + string.Join(",", am.triggers.Distinct());
            parts.Add(part);
        }
        if (go.transform.localPosition != Vector3.zero) parts.Add("at " + go.transform.localPosition);
        if (go.transform.localRotation != Quaternion.identity) parts.Add("rotation " + go.transform.localRotation);
        Engine.Print(indent + (go.activeSelf ? "" : "[inactive] ") + go.name + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
        foreach (Transform child in go.transform) Show(child.gameObject, indent + "  ");
    }
}
