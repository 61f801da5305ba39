// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.Events, UnityEngine.SceneManagement):
// objects, the behaviour lifecycle, a yaw-only transform hierarchy, a simple box physics, UI data, PlayerPrefs
// and a frame loop that the host (example/) drives. It only lets the game's scripts run; nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        internal Vector3 RotateY(float degrees)
        {
            var r = degrees * MathF.PI / 180f;
            return new Vector3(x * MathF.Cos(r) + z * MathF.Sin(r), y, -x * MathF.Sin(r) + z * MathF.Cos(r));
        }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public override string ToString() => value.ToString();
    }

    public enum RuntimePlatform { WindowsEditor, OSXEditor, LinuxEditor, WindowsPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.WindowsEditor;
        public static bool isEditor => platform.ToString().EndsWith("Editor");
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Saved ints, kept in the file PlayerPrefs.txt of the working directory.</summary>
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt");
        static Dictionary<string, int> Load() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();
        static void Save(Dictionary<string, int> d) => File.WriteAllLines(path, d.Select(p => p.Key + "=" + p.Value));
        public static int GetInt(string key, int defaultValue) => Load().TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Writes the file on every call, where Unity keeps changes in memory until
        /// PlayerPrefs.Save or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { var d = Load(); d[key] = value; Save(d); }
        public static void DeleteAll() => File.Delete(path);
    }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b) =>
            (a is null || a.destroyed) ? (b is null || b.destroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Searches inactive objects too, where Unity's FindObjectOfType skips them.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            PlayerLoop.objects.SelectMany(o => o.components).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Takes effect at once, where Unity delays destruction until the end of the current frame.
        /// Children go first, then OnDestroy runs on woken behaviours, then the object's AddTo
        /// subscriptions are disposed.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
                foreach (var c in go.components.OfType<MonoBehaviour>().Where(c => c.awoken)) c.Send("OnDestroy");
                foreach (var d in go.disposables) d.Dispose();
                foreach (var c in go.components) c.destroyed = true;
                go.transform.SetParent(null);
                PlayerLoop.objects.Remove(go);
            }
            obj.destroyed = true;
        }

        /// <summary>Copies the object with its children and components; references into the original point at the copy.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component))
                for (var t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && (f.IsPublic || t.Assembly == typeof(Object).Assembly) && Copyable(f.FieldType))
                            f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
            copy.transform.SetParent(parent);
            copy.AwakeTree();
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name, original.transform.GetType()) { layer = original.layer, activeSelf = original.activeSelf };
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (var c in original.components.Where(c => !(c is Transform)))
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform);
            return go;
        }

        static bool Copyable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && Copyable(t.GetElementType()));

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (!(value is Array a)) return value;
            var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (var i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<IDisposable> disposables = new List<IDisposable>();
        public int layer;
        public bool activeSelf = true;
        public Transform transform { get; }

        /// <summary>A RectTransform among the components takes the place of the Transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            PlayerLoop.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = (T)Attach(new T());
            if (c is MonoBehaviour b) b.TryAwake();
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>() where T : class =>
            GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

        public void SetActive(bool value)
        {
            activeSelf = value;
            AwakeTree();
        }

        internal void AwakeTree()
        {
            foreach (var b in components.OfType<MonoBehaviour>()) b.TryAwake();
            foreach (var child in transform.children.ToList()) child.gameObject.AwakeTree();
        }

        /// <summary>Calls the method of that name, public or not, on every component that has it.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A component without the method is skipped silently, and the parameter type must
            // match the value's type exactly; Unity by default logs an error when no component
            // receives the message.
            foreach (var c in components.ToList()) c.Send(methodName, value);
        }

        public static GameObject Find(string name) => PlayerLoop.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal void Send(string method, params object[] args) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType()).ToArray())
                ?.Invoke(this, args);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        internal void TryAwake()
        {
            if (awoken || PlayerLoop.loading || !gameObject.activeInHierarchy) return;
            awoken = true;
            Send("Awake");
        }

        internal bool Running => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class Transform : Component
    {
        [NonSerialized] Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value); }

        /// <summary>
        /// Keeps localPosition, so the world position moves with the new parent, whereas Unity's
        /// SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform value)
        {
            parentField?.children.Remove(this);
            parentField = value;
            value?.children.Add(this);
        }

        internal float yaw => localEulerAngles.y + (parent == null ? 0 : parent.yaw);

        public Vector3 position
        {
            // Ignores parent scale and every rotation but yaw, so, unlike Unity, a scaled parent
            // does not stretch its children's positions.
            get => parent == null ? localPosition : parent.position + localPosition.RotateY(parent.yaw);
            set => localPosition = parent == null ? value : (value - parent.position).RotateY(-parent.yaw);
        }

        public Vector3 up => Vector3.up;
    }

    public class RectTransform : Transform { }

    public class Material : Object { }

    public class Texture : Object { }

    public class Renderer : Behaviour
    {
        public Material material;
    }

    public class Animator : Behaviour
    {
        public string state;
        public void CrossFade(string stateName, float normalizedTransitionDuration) => state = stateName;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int pixelWidth = 1080, pixelHeight = 1920;

        /// <summary>A perspective projection looking along +z from the camera's position, in pixels.</summary>
        internal Vector2 WorldToScreenPoint(Vector3 p)
        {
            // Ignores the camera's rotation, so RectTransformUtility gives Unity's result only for
            // a camera facing +z.
            var d = p - transform.position;
            var f = pixelHeight / 2f / MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector2(pixelWidth / 2f + f * d.x / d.z, pixelHeight / 2f + f * d.y / d.z);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam.WorldToScreenPoint(worldPoint);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>Where the ray enters this box, turned with its object about Y; a ray that starts inside misses.</summary>
        internal float? Hit(Ray ray)
        {
            var o = (ray.origin - transform.position).RotateY(-transform.yaw) - center;
            var d = ray.direction.RotateY(-transform.yaw);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            foreach (var (oi, di, si) in new[] { (o.x, d.x, size.x), (o.y, d.y, size.y), (o.z, d.z, size.z) })
            {
                if (MathF.Abs(di) < 1e-6f) { if (MathF.Abs(oi) > si / 2) return null; continue; }
                float t1 = (-si / 2 - oi) / di, t2 = (si / 2 - oi) / di;
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            return near >= 0 && near <= far ? near : (float?)null;
        }

        internal float top => transform.position.y + center.y + size.y / 2;
        internal float bottom => top - size.y;
    }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        bool kinematic;

        /// <summary>A kinematic body stays where it is; making one kinematic stops it.</summary>
        public bool isKinematic
        {
            get => kinematic;
            set { kinematic = value; if (value) velocity = Vector3.zero; }
        }

        /// <summary>The body's mass is 1.</summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        static IEnumerable<BoxCollider> Colliders => PlayerLoop.objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.components.OfType<BoxCollider>()).Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = Colliders.Where(c => (layerMask & (1 << c.gameObject.layer)) != 0)
                .Select(c => new RaycastHit { collider = c, distance = c.Hit(ray) ?? float.PositiveInfinity })
                .Where(h => h.distance <= maxDistance).OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider != null;
        }

        /// <summary>Moves each dynamic body; one whose box collider is enabled comes to rest on the boxes it falls onto.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var body in PlayerLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Rigidbody>()).ToList())
            {
                if (body.isKinematic) continue;
                var t = body.transform;
                var box = body.GetComponent<BoxCollider>();
                float Bottom() => t.position.y + box.center.y - box.size.y / 2;
                body.velocity += gravity * dt;
                var before = box == null ? 0 : Bottom();
                t.position += body.velocity * dt;
                // Only a downward landing is resolved: a rising body passes through boxes, and
                // nothing stops a body sideways, unlike Unity's physics.
                if (box == null || !box.enabled || body.velocity.y > 0) continue;
                var ground = Colliders.Where(c => c != box && before >= c.bottom && Bottom() <= c.top
                    && c.Hit(new Ray(new Vector3(t.position.x, c.top + 1, t.position.z), Vector3.down)) != null)
                    .OrderByDescending(c => c.top).FirstOrDefault();
                if (ground == null) continue;
                t.position += new Vector3(0, ground.top - Bottom(), 0);
                body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
            }
        }
    }

    /// <summary>The host's side of the engine: the scene's objects and the frame loop.</summary>
    public static class PlayerLoop
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static bool loading;
        static List<Action> nextFrame = new List<Action>();

        /// <summary>Runs the action at the start of the next frame.</summary>
        internal static void Later(Action action) => nextFrame.Add(action);

        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            var later = nextFrame;
            nextFrame = new List<Action>();
            later.ForEach(a => a());
            List<MonoBehaviour> pending;
            while ((pending = Behaviours.Where(b => !b.started).ToList()).Count > 0)
                foreach (var b in pending) { b.started = true; b.Send("Start"); }
            // One physics step per frame with the frame's scaled time, where Unity steps at a
            // fixed 0.02 s interval by default.
            Physics.Simulate(Time.deltaTime);
            // Of the lifecycle messages, only Awake, Start, Update and OnDestroy are sent; Unity
            // also sends OnEnable, OnDisable, FixedUpdate, LateUpdate and others.
            foreach (var b in Behaviours) if (b.Running) b.Send("Update");
            UniRx.MainThreadDispatcher.Frame();
            DG.Tweening.DOTween.Frame(Time.deltaTime);
            SceneManagement.SceneManager.EndOfFrame();
        }

        static List<MonoBehaviour> Behaviours =>
            objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.awoken && b.Running).ToList();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
        public bool raycastTarget = true;
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The host's builder of a scene by name.</summary>
        public static Action<string> sceneBuilder;
        static string pending;

        public static void LoadScene(string sceneName) => pending = sceneName;

        /// <summary>Destroys every object of the scene, then has the host build the pending scene.</summary>
        internal static void EndOfFrame()
        {
            if (pending == null) return;
            var name = pending;
            pending = null;
            foreach (var o in PlayerLoop.objects.Where(o => o.transform.parent == null).ToList()) Object.Destroy(o);
            PlayerLoop.loading = true;
            try { sceneBuilder(name); }
            finally { PlayerLoop.loading = false; }
            foreach (var o in PlayerLoop.objects.Where(o => o.transform.parent == null).ToList()) o.AwakeTree();
        }
    }
}
