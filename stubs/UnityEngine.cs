// Stand-in for the Unity engine: only the members the game calls, with the engine rules its code
// relies on (wake and start order, activation, Instantiate's copying, RequireComponent, Resources
// read from JSON, simulated time and input). Not the engine: nothing is rendered or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Clones the whole hierarchy. References into it point at the clones.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = original.CloneTree(null, map);
            foreach (var pair in map) {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            clone.SetActive(original.activeSelf);
            return clone;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(flags)) {
                    // Only value types, strings and engine object references are copied;
                    // serializable arrays, lists and plain classes stay at their defaults, unlike
                    // Unity, which copies them too.
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    object value = f.GetValue(from);
                    if (value is Object obj) f.SetValue(to, map.TryGetValue(obj, out Object cloned) ? cloned : obj);
                    else if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(to, value);
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> _all = new List<GameObject>();

        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _all.Add(this);
            AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components) {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public static GameObject FindWithTag(string tag)
        {
            // Tags are not checked against a defined list, unlike Unity, which throws for an
            // undefined tag.
            return _all.Find(go => go.tag == tag && go.activeInHierarchy);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // Activation only runs Awake; no OnEnable or OnDisable is sent, unlike Unity.
            if (activeInHierarchy) Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (Type required in req.types) {
                    if (GetComponent(required) == null) AddComponent(required);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (transform == null) transform = (Transform)c;
            if (activeInHierarchy) Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        Component GetComponent(Type type)
        {
            return components.Find(type.IsInstanceOfType);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components) {
                if (c is T t) found.Add(t);
            }
            foreach (Transform child in transform.children) child.gameObject.CollectInChildren(found, includeInactive);
        }

        /// <summary>Runs Awake once on every component that is now active in the hierarchy.</summary>
        internal void Wake()
        {
            foreach (Component c in components.ToArray()) {
                if (c.awake || !activeInHierarchy) continue;
                c.awake = true;
                c.Awaken();
            }
            foreach (Transform child in transform.children.ToArray()) {
                if (child.gameObject.activeInHierarchy) child.gameObject.Wake();
            }
        }

        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name, unlike Unity, which appends "(Clone)" to it.
            var clone = new GameObject(name, transform.GetType()) { tag = tag };
            clone.activeSelf = false;
            clone.transform.SetParent(parent);
            map[transform] = clone.transform;
            for (int i = 1; i < components.Count; i++) {
                clone.AddComponent(components[i].GetType());
                map[components[i]] = clone.components[i];
            }
            foreach (Transform child in transform.children) child.gameObject.CloneTree(clone.transform, map);
            if (parent != null) clone.activeSelf = activeSelf;
            return clone;
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual void Awaken() { }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly List<MonoBehaviour> _woken = new List<MonoBehaviour>();

        Action _start, _update;
        bool _started;

        internal override void Awaken()
        {
            _woken.Add(this);
            // Only Start, Update and Awake are looked up, so messages such as LateUpdate or
            // OnEnable are never called, unlike Unity.
            _start = Message("Start");
            _update = Message("Update");
            Action awake = Message("Awake");
            if (awake != null) awake();
        }

        /// <summary>Pending Starts in the order the components woke, then every Update.</summary>
        internal static void RunFrame()
        {
            for (int i = 0; i < _woken.Count; i++) _woken[i].Run(false);
            for (int i = 0; i < _woken.Count; i++) _woken[i].Run(true);
        }

        void Run(bool update)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            if (!_started) {
                _started = true;
                if (_start != null) _start();
            }
            if (update && _update != null) _update();
        }

        Action Message(string method)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(method, flags, null, Type.EmptyTypes, null);
                if (m != null) return (Action)m.CreateDelegate(typeof(Action), this);
            }
            return null;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A plain field: moving a parent does not move its children, unlike Unity, where position
        /// is in world space; worldPositionStays is ignored too.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            if (gameObject.activeInHierarchy) gameObject.Wake();
        }

        public void SetAsFirstSibling()
        {
            // On an object without a parent this throws, unlike Unity, which reorders the scene's
            // root objects.
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class ScriptableObject : Object { }
    public class Sprite : Object { }
    public class Texture : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    /// <summary>Plays nothing: it keeps the state of a source, playing from Play until Stop.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float time;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop and time never advances, unlike Unity, where a clip
            // that is not looping stops at its end.
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] types;

        public RequireComponent(params Type[] types)
        {
            this.types = types;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public static class Resources
    {
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions {
            IncludeFields = true,
            PreferredObjectCreationHandling = JsonObjectCreationHandling.Populate,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>Reads Resources/path.json beside the program into a new T, or returns null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), _options) : null;
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Random
    {
        static readonly System.Random _random = new System.Random();

        public static float Range(float min, float max)
        {
            // NextDouble is below 1, so max is never returned, unlike Unity's float Range, which
            // includes max.
            return min + (float)_random.NextDouble() * (max - min);
        }
    }

    public static class Application
    {
        /// <summary>
        /// The program's own folder, unlike Unity's per-user data folder.
        /// </summary>
        public static string persistentDataPath { get { return AppContext.BaseDirectory; } }
    }

    public enum KeyCode
    {
        Space = 32,
        Mouse0 = 323
    }

    public static class Input
    {
        static HashSet<KeyCode> _released = new HashSet<KeyCode>();
        static HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key)
        {
            return _up.Contains(key);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return _up.Contains(KeyCode.Mouse0 + button);
        }

        /// <summary>Stand-in only: the key (or mouse button) is released in the next frame.</summary>
        public static void Release(KeyCode key)
        {
            _released.Add(key);
        }

        internal static void NextFrame()
        {
            _up = _released;
            _released = new HashSet<KeyCode>();
        }
    }

    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>Stand-in only: runs one frame that lasts delta seconds.</summary>
        public static void RunFrame(float delta)
        {
            frameCount++;
            // There is no timeScale: deltaTime always equals the unscaled delta, unlike Unity.
            deltaTime = unscaledDeltaTime = delta;
            realtimeSinceStartup += delta;
            Input.NextFrame();
            MonoBehaviour.RunFrame();
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:0.##}, {y:0.##})");
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
