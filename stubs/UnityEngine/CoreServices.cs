// Part of the stand-in for the Unity engine: application and its settings, logging, scenes, plain physics,
// camera, screen, immediate-mode GUI labels, local file reads and the serialization attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { WindowsEditor, LinuxPlayer, Android, IPhonePlayer }

    public enum SystemLanguage { Arabic, English, French, German, Russian, Spanish, Unknown }

    /// <summary>Settings come from environment variables (see README.md).</summary>
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FightingGame");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;
                // An unset or unknown value gives English, whatever the system language is.
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE"), true, out language) ? language : SystemLanguage.English;
            }
        }

        public static NetworkReachability internetReachability
        {
            get
            {
                return Environment.GetEnvironmentVariable("GAME_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                RuntimePlatform platform;
                // An unset or unknown value gives Android, whatever the machine actually runs.
                return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_PLATFORM"), true, out platform) ? platform : RuntimePlatform.Android;
            }
        }

        public static bool runInBackground { get; set; }

        public static void OpenURL(string url)
        {
            // Nothing is opened; the address is only printed.
            Engine.Print("OpenURL " + url);
        }

        public static void Quit()
        {
            Engine.Print("Application.Quit");
            // The process keeps running; only a flag is set for the engine loop to read.
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Print(message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Engine.Print("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            Engine.Print("Error: " + message + (context != null ? " (" + context.name + ")" : ""));
        }

        public static void LogException(Exception exception)
        {
            Engine.Print("Exception: " + exception);
        }
    }

    public sealed class WWW
    {
        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            // Only local files are read, at once and synchronously; a web address or missing file
            // gives an empty array, unlike Unity, which downloads it.
            bytes = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        public bool isDone { get { return true; } }

        public byte[] bytes { get; private set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            // No scene is loaded or unloaded; the request is only printed.
            Engine.Print("LoadScene " + sceneBuildIndex + " (" + mode + ")");
        }
    }
}

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }
    }

    /// <summary>A box around its object: center and size in local units, scaled by the object's scale.</summary>
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public bool isTrigger;
        internal readonly HashSet<Collider> touching = new HashSet<Collider>();

        internal Vector3 Min { get { return transform.position + Vector3.Scale(center - size * 0.5f, transform.lossyScale); } }

        internal Vector3 Max { get { return transform.position + Vector3.Scale(center + size * 0.5f, transform.lossyScale); } }

        private static Vector3 Lo(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

        private static Vector3 Hi(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        internal bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // With tMin starting at 0, a ray that starts inside a box hits it at distance 0,
            // unlike Unity, whose raycasts miss colliders they start inside.
            float tMin = 0f, tMax = float.MaxValue;
            Vector3 min = Lo(Min, Max), max = Hi(Min, Max);
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            hit = new RaycastHit { collider = this, distance = tMin, point = ray.origin + ray.direction * tMin };
            return true;
        }

        internal bool Overlaps(Collider other)
        {
            Vector3 a0 = Lo(Min, Max), a1 = Hi(Min, Max), b0 = Lo(other.Min, other.Max), b1 = Hi(other.Min, other.Max);
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }
    }

    public class BoxCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1f;
        public Vector3 velocity;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            if (isKinematic) return;
            Vector3 away = transform.position - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0 && distance > explosionRadius) return;
            float falloff = explosionRadius > 0 ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (away.normalized + Vector3.up * upwardsModifier).normalized;
            Vector3 impulse = direction * explosionForce * falloff;
            // Force is applied at once just like Impulse, unlike Unity, which spreads it over the
            // physics step.
            velocity += mode == ForceMode.Impulse || mode == ForceMode.Force ? impulse / mass : impulse;
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders()
        {
            return Engine.SceneRoots.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponentsInChildren<Collider>(false));
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.MaxValue, ~0);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = Hits(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return Hits(ray, float.MaxValue, ~0);
        }

        private static RaycastHit[] Hits(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                // Triggers are always skipped, unlike Unity, whose raycasts hit triggers by
                // default.
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger) continue;
                RaycastHit hit;
                if (c.Raycast(ray, out hit) && hit.distance <= maxDistance) hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Sends OnTriggerEnter to both objects when a collider starts to overlap a trigger.</summary>
        internal static void Step()
        {
            List<Collider> all = Colliders().ToList();
            foreach (Collider trigger in all.Where(c => c.isTrigger))
            {
                foreach (Collider other in all)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject) continue;
                    bool overlaps = trigger.Overlaps(other);
                    if (overlaps && trigger.touching.Add(other))
                    {
                        foreach (Component c in trigger.gameObject.components.ToList()) Engine.Send(c, "OnTriggerEnter", other);
                        foreach (Component c in other.gameObject.components.ToList()) Engine.Send(c, "OnTriggerEnter", trigger);
                    }
                    else if (!overlaps) trigger.touching.Remove(other);
                }
            }
        }
    }

    /// <summary>Looks along +z; one screen pixel is one world unit.</summary>
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera[] cameras = Engine.SceneRoots.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponentsInChildren<Camera>(false)).ToArray();
                // When no enabled camera is tagged MainCamera, any enabled camera is returned,
                // unlike Unity, which gives null then.
                return cameras.FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera") ?? cameras.FirstOrDefault(c => c.enabled);
            }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(transform.position + new Vector3(position.x, position.y, 0), Vector3.forward);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, whatever the window or display.
        /// </summary>
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
            // The style is ignored; only the rectangle and text are recorded for the engine to
            // collect.
            Engine.guiLabels.Add(new KeyValuePair<Rect, string>(position, text));
        }
    }
}
