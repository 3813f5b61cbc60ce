// Stand-in for the host that Unity's player would be: it builds scene 0 and runs frames, reading console commands
// (add, call, set, key, mouse, wait, show, quit) from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>The host never grants a purchase: the game's own grant, reached only after the store's answer.</summary>
    private static readonly string[] Refused = { "PremiumAccountController.PurchasePremiumAccount" };

    /// <summary>The plain [Serializable] game objects that `add` built, each under its type's name.</summary>
    private static readonly Dictionary<string, object> Plain = new Dictionary<string, object>();

    /// <summary>Metadata tokens of the game's methods that its code calls, and of those that it hands on to a purchase as delegates.</summary>
    private static HashSet<int> s_called, s_purchaseHandlers;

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
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) Wiring.Add(type, words.Length > 2 ? FindObject(words[2]).transform : null);
                else if (type.Assembly == typeof(Program).Assembly && type.IsDefined(typeof(SerializableAttribute), false)) Plain[type.Name] = Activator.CreateInstance(type);
                else throw new ArgumentException(type.Name + " is neither a component nor a serializable game class");
                return true;
            case "call":
                if (!Call(words[1], words[2], words.Skip(3).ToArray())) return true;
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
        if (Plain.TryGetValue(name, out object plain)) return new[] { plain };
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
        return type != null && go.GetComponent(type) != null ? new object[] { go.GetComponent(type) }.Concat(go.OwnComponents()) : go.OwnComponents();
    }

    private static IEnumerable<object> OwnComponents(this GameObject go)
    {
        return go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go);
    }

    /// <summary>Calls the method unless the console refuses it; false when refused (nothing runs).</summary>
    private static bool Call(string objectName, string methodName, string[] args)
    {
        Type named = Wiring.FindType(objectName);
        foreach (object target in Targets(objectName, named))
        {
            Type type = named != null && (target == null || named.IsInstanceOfType(target)) ? named : target.GetType();
            // An overload whose plain parameters take all the arguments comes before one that would take an argument as a callback.
            MethodInfo method = type.GetMethods(Members).Where(m => (m.Name == methodName || m.Name.EndsWith("." + methodName)) && !(m.IsSpecialName && !m.IsPublic) && m.GetParameters().Count(p => !p.IsOptional && !typeof(Delegate).IsAssignableFrom(p.ParameterType)) <= args.Length && m.GetParameters().Length >= args.Length && (target != null || m.IsStatic))
                .OrderBy(m => m.GetParameters().Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType)) >= args.Length ? 0 : 1).FirstOrDefault();
            if (method == null) continue;
            string refusal = Refusal(method, args);
            if (refusal != null)
            {
                Engine.Print("Refused: " + method.DeclaringType.Name + "." + method.Name + " " + refusal + "; nothing was changed");
                return false;
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? ConvertArg(args[i], p.ParameterType) : typeof(Delegate).IsAssignableFrom(p.ParameterType) ? Callback(p.ParameterType, p.Name) : p.DefaultValue).ToArray();
            object result = method.Invoke(method.IsStatic ? null : target, values);
            if (method.ReturnType != typeof(void)) Engine.Print(methodName + " returned " + Describe(result));
            return true;
        }
        throw new ArgumentException("No method " + methodName + " with " + args.Length + " arguments on " + objectName);
    }

    /// <summary>
    /// Why `call` may not run the method, or null. It reaches a method written in the source that a button, a key or an
    /// animation event could reach: never one that the compiler made (a lambda, a local function), a store listener's
    /// member, a handler that runs only after the store's answer, the premium grant, or a write or delete of the premium
    /// accounts table.
    /// </summary>
    private static string Refusal(MethodInfo m, string[] args)
    {
        if (m.Name.Contains('<') || m.DeclaringType.IsDefined(typeof(CompilerGeneratedAttribute)) || (m.IsDefined(typeof(CompilerGeneratedAttribute)) && !m.IsSpecialName))
            return "is made by the compiler (a lambda or a local function), not written in the source";
        Type listener = StoreInterfaces(m.DeclaringType).FirstOrDefault(i => m.DeclaringType.GetInterfaceMap(i).TargetMethods.Any(t => t.MethodHandle == m.MethodHandle));
        if (listener != null)
            return "answers the store (" + listener.Name + ")";
        if (IsPurchaseHandler(m))
            return "is a handler that the game hands on to a purchase and never calls: it runs only after the store's answer";
        if (Refused.Contains(m.DeclaringType.Name + "." + m.Name))
            return "grants what only a paid purchase grants";
        string premiumTable = Wiring.FindType("PremiumAccountController")?.GetField("PremiumAccountsTableName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string;
        if (premiumTable != null && !m.Name.StartsWith("Get") && args.Contains(premiumTable))
            return "would write or delete in the premium accounts table " + premiumTable;
        return null;
    }

    /// <summary>The billing service's interfaces (IStoreListener and the like) that a type implements.</summary>
    private static IEnumerable<Type> StoreInterfaces(Type type)
    {
        return type.GetInterfaces().Where(i => i.Namespace == typeof(UnityEngine.Purchasing.IStoreListener).Namespace);
    }

    /// <summary>
    /// Whether the game's code never calls the method and hands it on as a delegate (ldftn) to a purchase: the member that
    /// takes the delegate (an event field it is added to, or the method it is passed to) belongs to a store listener or
    /// speaks of a purchase in its name (EventPremiumAccountPurchasedSuccessfully, PurchasePremiumAccount).
    /// </summary>
    private static bool IsPurchaseHandler(MethodInfo method)
    {
        if (s_called == null)
        {
            s_called = new HashSet<int>();
            s_purchaseHandlers = new HashSet<int>();
            Dictionary<ushort, OpCode> codes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => (ushort)o.Value);
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Type t in typeof(Program).Assembly.GetTypes())
            {
                foreach (MethodBase m in t.GetMethods(declared).Cast<MethodBase>().Concat(t.GetConstructors(declared)))
                {
                    byte[] il = m.GetMethodBody()?.GetILAsByteArray() ?? new byte[0];
                    var handedOn = new List<int>();
                    for (int i = 0; i < il.Length;)
                    {
                        OpCode op = codes[il[i] == 0xFE ? (ushort)(0xFE00 | il[i + 1]) : il[i]];
                        i += op.Size;
                        int token = op.OperandType == OperandType.InlineMethod || op.OperandType == OperandType.InlineField ? BitConverter.ToInt32(il, i) : 0;
                        if (op == OpCodes.Ldftn || op == OpCodes.Ldvirtftn) handedOn.Add(token);
                        else if (op == OpCodes.Call || op == OpCodes.Callvirt) s_called.Add(token);
                        if (handedOn.Count > 0 && (op == OpCodes.Call || op == OpCodes.Callvirt || op == OpCodes.Stfld || op == OpCodes.Stsfld))
                        {
                            MemberInfo taker = Resolve(m, token);
                            if (taker != null && taker.DeclaringType != typeof(Delegate))
                            {
                                if (taker.Name.Contains("Purchase") || StoreInterfaces(taker.DeclaringType).Any()) s_purchaseHandlers.UnionWith(handedOn);
                                handedOn.Clear();
                            }
                        }
                        i += op.OperandType == OperandType.InlineNone ? 0
                            : op.OperandType == OperandType.ShortInlineBrTarget || op.OperandType == OperandType.ShortInlineI || op.OperandType == OperandType.ShortInlineVar ? 1
                            : op.OperandType == OperandType.InlineVar ? 2
                            : op.OperandType == OperandType.InlineI8 || op.OperandType == OperandType.InlineR ? 8
                            : op.OperandType == OperandType.InlineSwitch ? 4 + 4 * BitConverter.ToInt32(il, i) : 4;
                    }
                }
            }
        }
        return method.Module == typeof(Program).Module && s_purchaseHandlers.Contains(method.MetadataToken) && !s_called.Contains(method.MetadataToken);
    }

    private static MemberInfo Resolve(MethodBase m, int token)
    {
        try
        {
            return m.Module.ResolveMember(token, m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, m.IsGenericMethod ? m.GetGenericArguments() : null);
        }
        catch (ArgumentException)
        {
            return null;
        }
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
        if (type.IsArray || (type.IsGenericType && type.GetGenericArguments().Length == 1 && type.IsAssignableFrom(typeof(List<>).MakeGenericType(type.GetGenericArguments()))))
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
            return FromJson(JsonDocument.Parse(text).RootElement);
        }
        if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color))
        {
            float[] f = text.Trim('(', ')').Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Color)) return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            return type == typeof(Vector2) ? (object)new Vector2(f[0], f[1]) : new Vector3(f[0], f[1], f[2]);
        }
        if (type == typeof(GameObject)) return FindObject(text);
        if (typeof(Component).IsAssignableFrom(type)) return FindObject(text).GetComponent(type);
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>A JSON value as Parse's JSON gives it: objects as dictionaries, arrays as lists, whole numbers as long, null as null.</summary>
    private static object FromJson(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                var dictionary = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) dictionary[p.Name] = FromJson(p.Value);
                return dictionary;
            case JsonValueKind.Array:
                return e.EnumerateArray().Select(FromJson).ToList();
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
            case JsonValueKind.True:
            case JsonValueKind.False:
                return e.ValueKind == JsonValueKind.True;
            default:
                return null;
        }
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
        foreach (Component c in go.OwnComponents())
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
            if (c is Renderer ro && ro.material.GetTextureOffset("_MainTex") != Vector2.zero) part += " offset " + ro.material.GetTextureOffset("_MainTex");
            if (c is Image im && im.material.GetColor("_TintColor") != Color.white) part += " material tint " + im.material.GetColor("_TintColor");
            if (c is ParticleSystem ps && ps.isPlaying) part += " playing";
            if (c is Rigidbody rb) part += (rb.isKinematic ? " kinematic" : "") + (rb.velocity != Vector3.zero ? " velocity " + rb.velocity : "");
            if (c is Animation an && !string.IsNullOrEmpty(an.playing)) part += " playing " + an.playing;
            if (c is Animator am && am.triggers.Count > 0) part += " triggers " + string.Join(",", am.triggers.Distinct());
            parts.Add(part);
        }
        if (go.tag != "Untagged") parts.Add("tag " + go.tag);
        if (go.transform.localPosition != Vector3.zero) parts.Add("at " + go.transform.localPosition);
        if (go.transform.localRotation != Quaternion.identity) parts.Add("rotation " + go.transform.localRotation);
        Engine.Print(indent + (go.activeSelf ? "" : "[inactive] ") + go.name + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
        foreach (Transform child in go.transform) Show(child.gameObject, indent + "  ");
    }
}
