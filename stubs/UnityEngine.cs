// Stand-in for Unity's engine (UnityEngine): a plain headless host that lets the game's scripts run.
// It holds only the members that the scripts, the start and the tests call; nothing is drawn and no sound
// is played. Engine is the player's own part: levels, the frame loop and the building of scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;

        public string name { get; set; }
        public override string ToString() => name;
        public int GetInstanceID() => id;

        static bool Gone(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only GameObjects can be copied in this stub, since the cast fails for a component.
        /// Unity's Instantiate also copies a component together with its object.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)(Object)Engine.Copy((GameObject)(Object)original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)(Object)Engine.Copy((GameObject)(Object)original, t => { t.position = position; t.rotation = rotation; });
        /// <summary>
        /// Only a GameObject can be destroyed in this stub, while Unity also destroys a single
        /// component.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => Engine.destroying.Add(((GameObject)obj, Engine.gameTime + t));
        /// <summary>
        /// Takes only a GameObject in this stub, where Unity also accepts a component and keeps
        /// that component's object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).kept = true;
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) =>
            Engine.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept, asset;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value) Engine.Wake(this, true); else Engine.Disable(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Wake(this, false);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool awoken, on, started;
    }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Engine.routines.Add((this, routine, Time.frameCount));
        }
    }

    /// <summary>The player's part: registered levels, building and waking a scene, and the frame loop.</summary>
    public static class Engine
    {
        public static readonly Dictionary<int, Action> levels = new Dictionary<int, Action>();
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<(GameObject obj, float at)> destroying = new List<(GameObject, float)>();
        internal static readonly List<(Behaviour owner, IEnumerator routine, int frame)> routines = new List<(Behaviour, IEnumerator, int)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static float gameTime;
        internal static int? levelToLoad;
        static bool building;

        /// <summary>Runs build with no life cycle, then wakes every object active in the hierarchy in creation order.</summary>
        public static void Build(Action build)
        {
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (var obj in scene.ToArray()) Wake(obj, false);
        }

        /// <summary>Makes an asset of obj and its children: out of the scene, with no life cycle.</summary>
        public static GameObject Prefab(GameObject obj)
        {
            obj.asset = true;
            scene.Remove(obj);
            foreach (var child in obj.transform.children) Prefab(child.gameObject);
            return obj;
        }

        public static void Load(int level)
        {
            foreach (var root in scene.Where(g => g.transform.parent == null && !g.kept).ToArray()) Kill(root);
            Application.loadedLevel = level;
            Build(levels[level]);
        }

        public static void Frame()
        {
            Input.Step();
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            foreach (var b in Live().Where(b => !b.started))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour mono) mono.StartCoroutine(routine);
            }
            foreach (var b in Live().Where(b => b.started)) if (b.on) Call(b, "Update");
            foreach (var r in routines.ToArray())
                if (r.frame != Time.frameCount && (!r.owner.on || !r.routine.MoveNext())) routines.Remove(r);
            foreach (var b in Live().Where(b => b.started)) if (b.on) Call(b, "LateUpdate");
            gameTime += Time.deltaTime;
            Time.frameCount++;
            foreach (var d in destroying.Where(d => d.at <= gameTime).ToArray())
            {
                destroying.Remove(d);
                Kill(d.obj);
            }
            if (levelToLoad is int level)
            {
                levelToLoad = null;
                Load(level);
            }
        }

        static List<Behaviour> Live() =>
            scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).Where(b => b.on).ToList();

        internal static void Wake(GameObject obj, bool children)
        {
            // While Build or Copy runs, Awake and OnEnable wait until it ends in this stub. Unity
            // calls them as soon as an active object gets the component.
            if (building || obj.asset || !obj.activeInHierarchy) return;
            foreach (var b in obj.components.OfType<Behaviour>().ToArray())
            {
                if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
                if (!b.on) { b.on = true; Call(b, "OnEnable"); }
            }
            if (children) foreach (var child in obj.transform.children.ToArray()) Wake(child.gameObject, true);
        }

        internal static void Disable(GameObject obj)
        {
            foreach (var b in obj.components.OfType<Behaviour>().Where(b => b.on).ToArray()) { b.on = false; Call(b, "OnDisable"); }
            foreach (var child in obj.transform.children.ToArray()) Disable(child.gameObject);
        }

        static void Kill(GameObject obj)
        {
            if (obj.destroyed) return;
            Disable(obj);
            obj.transform.parent?.children.Remove(obj.transform);
            Bury(obj);
        }

        static void Bury(GameObject obj)
        {
            foreach (var c in obj.components)
            {
                if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
            }
            obj.destroyed = true;
            scene.Remove(obj);
            foreach (var child in obj.transform.children.ToArray()) Bury(child.gameObject);
        }

        static object Call(Behaviour b, string method)
        {
            var key = (b.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
                methods[key] = m = key.Item1.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { return m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); return null; }
        }

        /// <summary>Instantiate's copy: new components, public fields copied, references into the copy pointed at the copy.</summary>
        internal static GameObject Copy(GameObject original, Action<Transform> place)
        {
            var map = new Dictionary<object, object>();
            var wasBuilding = building;
            building = true;
            var copy = Clone(original, null, map);
            copy.name = original.name + "(Clone)";
            // Every public field is copied, of any type, and no private field is. Unity copies the
            // serialized fields instead, which include private fields marked SerializeField and
            // leave out types it cannot serialize, such as delegates.
            foreach (var pair in map.Where(p => p.Key is Component))
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(pair.Value, Map(field.GetValue(pair.Key), map));
            place?.Invoke(copy.transform);
            building = wasBuilding;
            Wake(copy, true);
            return copy;
        }

        static GameObject Clone(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.SetParent(parent);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var component = (Component)Activator.CreateInstance(c.GetType());
                component.gameObject = copy;
                copy.components.Add(component);
                map[c] = component;
            }
            foreach (var child in original.transform.children) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case Object o when map.TryGetValue(o, out var mapped): return mapped;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++) newArray.SetValue(Map(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) newList.Add(Map(item, map));
                    return newList;
                default: return value;
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition, eulerAngles;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Vector3 position
        {
            // Only the parent's position is added here; the parent's rotation and scale are
            // ignored, unlike in Unity.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Quaternion rotation { get => new Quaternion { eulerAngles = eulerAngles }; set => eulerAngles = value.eulerAngles; }
        public Transform parent { get => _parent; set => SetParent(value); }

        public void SetParent(Transform newParent)
        {
            var keep = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            position = keep;
        }

        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split('/')) found = found?.children.FirstOrDefault(c => c.gameObject.name == part);
            return found;
        }

        /// <summary>
        /// Moves along the world axes in this stub, where Unity's Translate moves along the
        /// object's own axes by default.
        /// </summary>
        public void Translate(Vector3 translation) => position += translation;
        public void Translate(float x, float y, float z) => position += new Vector3(x, y, z);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    /// <summary>Kept as Euler angles: enough for DORotate and Quaternion.identity.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
    }

    public struct Rect
    {
        public float xMin, yMin, xMax, yMax;
        public Rect(float x, float y, float width, float height) { xMin = x; yMin = y; xMax = x + width; yMax = y + height; }
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color green => new Color(0, 1, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Round(float f) => MathF.Round(f);
        /// <summary>
        /// A fixed tolerance of 1e-5 in this stub, where Unity's tolerance grows with the size of
        /// the values.
        /// </summary>
        public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
    }

    public static class Random
    {
        static System.Random random = new System.Random();
        public static void InitState(int seed) => random = new System.Random(seed);
        public static int Range(int min, int max) => min < max ? random.Next(min, max) : min;
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool isPlaying => true;
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(int index) => Engine.levelToLoad = index;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static int frameCount { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// A fixed frame length from targetFrameRate, or 1/60 when it is unset, where Unity
        /// measures real elapsed time.
        /// </summary>
        public static float unscaledDeltaTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
    }

    public enum KeyCode { Escape }
    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>Set by the host for the next frame; Down and Up hold only in the frame of the change.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButton, escape, touchSupported;
        public static int touchCount;
        public static Touch touch;
        static bool wasHeld, down, up;

        internal static void Step()
        {
            down = mouseButton && !wasHeld;
            up = !mouseButton && wasHeld;
            wasHeld = mouseButton;
        }

        /// <summary>
        /// The key is ignored in this stub, and the result stays true for as long as the host
        /// leaves the flag set. Unity answers true only in the frame the given key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => escape;
        /// <summary>
        /// The button index is ignored in this stub; every index reads the one button.
        /// </summary>
        public static bool GetMouseButton(int button) => mouseButton;
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButtonUp(int button) => up;
        public static Touch GetTouch(int index) => touch;
    }

    public static class Screen
    {
        public static int width, height;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize;
        /// <summary>
        /// Gives the first active camera found in this stub, where Unity gives the camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var unitsPerPixel = orthographicSize * 2 / Screen.height;
            var at = transform.position;
            return new Vector3(at.x + (p.x - Screen.width / 2f) * unitsPerPixel, at.y + (p.y - Screen.height / 2f) * unitsPerPixel, at.z + p.z);
        }
    }

    /// <summary>Kept in memory and in one plain file under the user's home, as a phone keeps them.</summary>
    public static class PlayerPrefs
    {
        static string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tiles-playerprefs");
        static Dictionary<string, string> values;

        public static string path { get => file; set { file = value; values = null; } }

        static Dictionary<string, string> Values => values ??= File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static void Set(string key, IFormattable value)
        {
            Values[key] = value.ToString(null, CultureInfo.InvariantCulture);
            // Every Set rewrites the file at once in this stub, where Unity writes to disk on Save
            // or when the application quits.
            File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        public static void DeleteAll()
        {
            Values.Clear();
            File.Delete(file);
        }
    }

    public static class Resources
    {
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Plays nothing: its time runs with unscaled time while it plays, and a clip that starts says its name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float volume = 1;
        bool paused;
        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        public void Play()
        {
            time = 0;
            isPlaying = true;
            paused = false;
            Console.WriteLine("sound: " + clip?.name + (mute ? " (muted)" : ""));
        }

        public void Stop() => isPlaying = paused = false;

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying |= paused;
            paused = false;
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.unscaledDeltaTime;
            if (time >= clip.length) { isPlaying = false; time = 0; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)] public class SelectionBaseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditModeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    /// <summary>The phone and the game's Java plug-in: each call says itself.</summary>
    public class AndroidJavaObject
    {
        /// <summary>The billing's answer to sendSMS: unpaid, unless a test's own call sets it.</summary>
        public static bool smsPaid;

        public void Call(string method, params object[] args) => Call<object>(method, args);

        public T Call<T>(string method, params object[] args)
        {
            Console.WriteLine("java: " + method + "(" + string.Join(", ", args) + ")");
            switch (method)
            {
                case "moveTaskToBack":
                    Console.WriteLine("phone: the app went to the background");
                    return (T)(object)true;
                case "sendSMS":
                    Console.WriteLine("plug-in: the SMS purchase was " + (smsPaid ? "paid" : "not paid"));
                    return (T)(object)(smsPaid ? 1 : 0);
                default:
                    return default;
            }
        }
    }

    public class AndroidJavaClass
    {
        public AndroidJavaClass(string className) { }
        /// <summary>
        /// The field name is ignored in this stub and a new empty object comes back, where Unity
        /// returns the static field's value.
        /// </summary>
        public T GetStatic<T>(string fieldName) where T : new() => new T();
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite, overrideSprite;
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Text : Behaviour
    {
        public string text;
        public Color color = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}
