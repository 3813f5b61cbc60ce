// Part of the stand-in for the Unity engine: the frame loop, life-cycle messages, coroutines, time and input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The player loop that Unity would run: the host (the player or a test) drives it.</summary>
    public static class Engine
    {
        /// <summary>
        /// Each frame advances time by exactly this much (times timeScale), whatever real time
        /// passes, unlike Unity, where deltaTime follows the measured frame time; unscaledDeltaTime
        /// is this fixed value too.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Rect, string>> guiLabels = new List<KeyValuePair<Rect, string>>();

        /// <summary>Every line the engine and the game printed, in order.</summary>
        public static readonly List<string> Output = new List<string>();

        public static int FrameCount { get; private set; }

        public static bool QuitRequested { get; internal set; }

        public static IReadOnlyList<string> GuiLabels { get { return guiLabels.Select(l => l.Value).ToList(); } }

        public static IEnumerable<GameObject> SceneRoots { get { return Roots.ToList(); } }

        public static void Print(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Destroys every object and returns time, input and output to their start.</summary>
        public static void Reset()
        {
            // Objects made while others are destroyed (a singleton reached from OnDestroy) go too.
            for (int pass = 0; pass < 3 && Roots.Count > 0; pass++)
                foreach (GameObject go in Roots.ToList()) DestroyNow(go);
            Roots.Clear();
            awoken.Clear();
            started.Clear();
            destroyQueue.Clear();
            running.Clear();
            guiLabels.Clear();
            Output.Clear();
            Resources.ClearCache();
            Time.Reset();
            Input.Reset();
            FrameCount = 0;
            QuitRequested = false;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Step();
        }

        public static void Run(float seconds)
        {
            RunFrames(Math.Max(1, (int)Math.Round(seconds / FrameTime)));
        }

        public static void Step()
        {
            Time.Advance();
            Input.BeginFrame();
            FrameCount++;
            Physics.Step();
            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!started.Contains(b) && awoken.Contains(b) && b.isActiveAndEnabled)
                {
                    started.Add(b);
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours) if (started.Contains(b) && b.isActiveAndEnabled) Send(b, "Update");
            foreach (Coroutine c in running.ToList()) if (c.waitsFrame && !c.IsWaitingForEndOfFrame) c.Tick(false);
            guiLabels.Clear();
            // OnGUI is sent once per frame here, while Unity calls it several times a frame, once
            // for each GUI event such as layout and repaint.
            foreach (MonoBehaviour b in behaviours) if (started.Contains(b) && b.isActiveAndEnabled) Send(b, "OnGUI");
            foreach (Coroutine c in running.ToList()) if (c.IsWaitingForEndOfFrame) c.Tick(true);
            foreach (Coroutine c in running) c.waitsFrame = true;
            // Objects are destroyed only after OnGUI and the end-of-frame coroutines have run, so
            // those still see them; Unity removes destroyed objects after the update loop and
            // before rendering.
            ProcessDestroyQueue();
            Input.EndFrame();
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Roots.ToList()) if (go.activeInHierarchy) list.AddRange(go.GetComponentsInChildren<MonoBehaviour>(false));
            return list;
        }

        /// <summary>
        /// A handler matches only when its parameter count equals the count of arguments sent, so a
        /// handler that leaves out an argument Unity lets it omit, as a collision message may, is
        /// never found here.
        /// </summary>
        internal static MethodInfo FindMessage(Type type, string name, int argCount = 0)
        {
            string key = type.FullName + "." + name + argCount;
            if (messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            messages[key] = found;
            return found;
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour) || c.destroyed) return;
            MethodInfo m = FindMessage(c.GetType(), message, args.Length);
            if (m == null) return;
            object result;
            try
            {
                result = m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return;
            }
            // Any message whose method returns an IEnumerator runs as a coroutine here, Awake and
            // Update included; Unity runs Start that way but not Awake or Update.
            if (result is IEnumerator routine && c is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        internal static void Awaken(Component c)
        {
            if (awoken.Add(c)) Send(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        internal static void Enable(Behaviour b)
        {
            if (!awoken.Contains(b)) { Awaken(b); return; }
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            Send(b, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (!go.activeInHierarchy) return;
                if (!awoken.Contains(c)) Awaken(c);
                else if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b && b.enabled && awoken.Contains(c)) Send(c, "OnDisable");
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.destroyQueued) return;
            if (delay <= 0) obj.destroyQueued = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroyQueue()
        {
            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.Value > Time.time + 1e-5f) continue;
                destroyQueue.Remove(entry);
                if (!entry.Key.destroyed) DestroyNow(entry.Key);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                Roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy && awoken.Contains(c)) Send(c, "OnDisable");
                if (awoken.Contains(c)) Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Forget(c);
            }
            else obj.destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                if (awoken.Contains(c)) Send(c, "OnDestroy");
                c.destroyed = true;
                Forget(c);
            }
            go.destroyed = true;
        }

        private static void Forget(Component c)
        {
            awoken.Remove(c);
            started.Remove(c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            owner.coroutines.Add(c);
            running.Add(c);
            c.Tick(false);
            return c;
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal bool done;
        internal bool waitsFrame;
        private object waitingFor;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool IsWaitingForEndOfFrame { get { return waitingFor is WaitForEndOfFrame; } }

        internal void Stop()
        {
            done = true;
            Engine.running.Remove(this);
            owner.coroutines.Remove(this);
        }

        internal void Tick(bool endOfFrame)
        {
            if (done) return;
            if (waitingFor is WaitForSeconds && Time.time + 1e-5f < resumeAt) return;
            if (waitingFor is Coroutine other && !other.done) return;
            if (waitingFor is WaitForEndOfFrame && !endOfFrame) return;
            waitingFor = null;
            waitsFrame = false;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = current;
                if (current is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            Stop();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public static class Time
    {
        private static float m_timeScale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }

        /// <summary>
        /// Gives deltaTime unchanged, where Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }

        public static float timeScale
        {
            get { return m_timeScale; }
            set { m_timeScale = Math.Max(0f, value); }
        }

        internal static void Advance()
        {
            deltaTime = Engine.FrameTime * m_timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0;
            deltaTime = 0;
            m_timeScale = 1f;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static bool pendingDown, pendingUp, mouseDown, mouseUp, mouseHeld;
        private static Vector3 pendingPosition;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>The host presses a key: GetKeyDown is true during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        /// <summary>The host moves the mouse (or a finger) for the next frame: "down", "up" or "hold".</summary>
        public static void SetMouse(string action, float x, float y)
        {
            pendingPosition = new Vector3(x, y, 0);
            if (action == "down") { pendingDown = true; mouseHeld = true; }
            else if (action == "up") { pendingUp = true; mouseHeld = false; }
            else mouseHeld = true;
        }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        /// <summary>
        /// Only button 0 is ever reported by these three calls; Unity also reports the right (1)
        /// and middle (2) buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        public static bool GetMouseButton(int button) { return button == 0 && (mouseHeld || mouseDown); }

        internal static void BeginFrame()
        {
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            mouseDown = pendingDown;
            mouseUp = pendingUp;
            pendingDown = pendingUp = false;
            mousePosition = pendingPosition;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseDown = mouseUp = false;
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            keysDown.Clear();
            pendingDown = pendingUp = mouseDown = mouseUp = mouseHeld = false;
            pendingPosition = Vector3.zero;
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>
    /// From Backspace on, members are numbered 1, 2, 3 and so on rather than with Unity's KeyCode
    /// values, so an int cast to KeyCode names a different key than it would in Unity.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Home, End, PageUp, PageDown
    }
}
