// Stand-in for the engine (not the real engine): the object model, transforms, the frame loop, messages,
// coroutines, time, input, scenes, files, JSON, logging, and the host's side (Host) that the example drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type[] types;
        public RequireComponent(Type a, Type b = null, Type c = null) { types = new[] { a, b, c }.Where(t => t != null).ToArray(); }
    }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class MultilineAttribute : Attribute { }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        string _name;
        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Clone(original, parent, true, position, rotation);

        public static void Destroy(Object obj, float t = 0)
        {
            if (obj) Engine.destroys.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Here the root of any object's hierarchy is marked to survive LoadScene. Unity instead
        /// applies DontDestroyOnLoad only to root GameObjects and warns for child objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// enabled is a plain property in this stub, so changing it calls no OnEnable or OnDisable,
        /// unlike Unity. CallAll only reads it to skip Start and the update messages.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int readyFrame;
        internal float resumeAt;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive GameObject. This stub runs it up to
        /// its first yield regardless, and RunCoroutines ends it on its next pass if the owner is
        /// still inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this, routine = routine };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            // This matches every coroutine started with this enumerator on any behaviour, while
            // Unity stops only those that this behaviour started.
            foreach (var c in Engine.coroutines.Where(c => c.routine == routine)) c.done = true;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitUntil : YieldInstruction
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool active = true, prefab, keep;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform))) AddComponent(t);
        }
        internal GameObject(bool bare) { }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.prefab;

        /// <summary>
        /// Only activation sends a message here, Awake for not-yet-awoken behaviours in the tree.
        /// OnEnable and OnDisable, which Unity sends on each change, are never called.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value) Engine.AwakeTree(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.types)
                    if (!components.Any(t.IsInstanceOfType)) AddComponent(t);
            var c = Attach((Component)Activator.CreateInstance(type));
            Engine.Fill(c, 0);
            if (c is MonoBehaviour mb && !Engine.building && activeInHierarchy && !IsAsset)
            {
                mb.awoken = true;
                Engine.Call(mb, "Awake");
            }
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!g.activeInHierarchy) return;
                list.AddRange(g.components.OfType<T>());
                foreach (var child in g.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 lossyScale => parentT is null ? ls : Mul(parentT.lossyScale, ls);
        public Vector3 position
        {
            get => parentT is null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT is null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT is null ? lr : parentT.rotation * lr;
            set => lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Mul(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(rotation) * (p - position), lossyScale);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Transform root => parentT is null ? this : parentT.root;
        public Transform parent { get => parentT; set => SetParent(value); }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            ls = p is null ? scale : Div(scale, p.lossyScale);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentT is null ? Engine.objects.Where(o => o.transform.parentT is null).ToList().IndexOf(go) : parentT.children.IndexOf(this);
    }

    public class RectTransform : Transform { }

    /// <summary>
    /// Time advances by a fixed frameTime of 0.02 s per frame, so deltaTime is always 0.02 ×
    /// timeScale (0 when paused), unlike Unity's measured frame times. frameTime itself is not a
    /// Unity member.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1;
        public const float frameTime = 0.02f;
    }

    public static class Input
    {
        internal static HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), release = new HashSet<string>();
        internal static Dictionary<string, bool> pending = new Dictionary<string, bool>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetButton(string name) => held.Contains(name);
        public static bool GetButtonDown(string name) => down.Contains(name);
        /// <summary>
        /// GetKey and GetKeyDown read the same sets as the button calls, so a key name is just
        /// another button name. Unity looks up keyboard keys by name separately from the Input
        /// Manager's buttons.
        /// </summary>
        public static bool GetKey(string name) => held.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0;
        /// <summary>
        /// Axes hold whatever value the host set, with no smoothing, so GetAxisRaw equals GetAxis
        /// here. In Unity only GetAxisRaw skips smoothing.
        /// </summary>
        public static float GetAxisRaw(string name) => GetAxis(name);

        internal static void BeginFrame()
        {
            foreach (var p in pending)
            {
                held.Add(p.Key);
                down.Add(p.Key);
                if (p.Value) release.Add(p.Key);
            }
            pending.Clear();
        }
        internal static void EndFrame()
        {
            down.Clear();
            held.ExceptWith(release);
            release.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message?.ToString() ?? "Null");
        /// <summary>
        /// Both draw methods have empty bodies in this stub, while Unity draws these lines in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
    }

    public static class Application
    {
        /// <summary>
        /// Unity picks a per-platform folder. Here the PERSISTENT_DATA_PATH environment variable
        /// wins, else a Game folder under local application data is used, and the folder is created
        /// on every read.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Unity's Quit is ignored in the Editor and closes the player. Here it sends
        /// OnApplicationQuit to behaviours on active objects and sets a flag that stops
        /// Host.RunFrames.
        /// </summary>
        public static void Quit()
        {
            foreach (var mb in Engine.Live<MonoBehaviour>().ToList()) Engine.Call(mb, "OnApplicationQuit");
            Engine.quit = true;
        }
    }

    /// <summary>
    /// Unlike Unity's JsonUtility, this reads and writes only public fields, because
    /// System.Text.Json honours neither attribute. Private [SerializeField] fields are skipped, and
    /// public [NonSerialized] fields are included. The modifier also removes properties and members
    /// of UnityEngine.Object types.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                            if (info.Properties[i].AttributeProvider is PropertyInfo || typeof(Object).IsAssignableFrom(info.Properties[i].PropertyType))
                                info.Properties.RemoveAt(i);
                    }
                }
            }
        };
        static readonly JsonSerializerOptions pretty = new JsonSerializerOptions(options) { WriteIndented = true };
        public static string ToJson(object obj, bool prettyPrint = false) => JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    // The host's side: what the engine's player does around the scripts. Used by the example and the tests.
    public static class Host
    {
        public static void RegisterScene(string name, Action build) => Engine.builders[name] = build;
        public static void RegisterOtherScenes(Action<string> build) => Engine.otherBuilder = build;
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };
        public static void LoadFirstScene(string name) => Engine.LoadScene(name);
        public static void Press(string name) => Input.pending[name] = true;
        public static void Hold(string name) => Input.pending[name] = false;
        public static void Release(string name) { Input.pending.Remove(name); Input.held.Remove(name); }
        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
        public static bool QuitRequested => Engine.quit;
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !Engine.quit; i++) Engine.Frame();
        }
        public static void Wait(float seconds) => RunFrames(Math.Max(1, (int)Math.Round(seconds / Time.frameTime)));
        public static IEnumerable<GameObject> Objects => Engine.objects.Where(o => !o.IsAsset).ToList();
        public static GameObject Find(string name) =>
            Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy) ?? Objects.FirstOrDefault(o => o.name == name);
        public static void Reset()
        {
            foreach (var o in Engine.objects.ToList()) Engine.DestroyNow(o);
            Engine.objects.Clear();
            Engine.coroutines.Clear();
            Engine.destroys.Clear();
            Engine.pendingScene = null;
            Engine.quit = false;
            Engine.frame = 0;
            Engine.sceneName = null;
            SceneManager.Clear();
            Input.held.Clear(); Input.down.Clear(); Input.pending.Clear(); Input.axes.Clear(); Input.release.Clear();
            Input.mousePosition = Vector3.zero;
            Time.time = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
        }
    }

    internal static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static Action<string> otherBuilder;
        internal static (string name, AsyncOperation op)? pendingScene;
        internal static string sceneName;
        internal static bool building, quit;
        internal static int frame;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<T> Live<T>()
        {
            foreach (var o in objects.ToList())
                if (o.activeInHierarchy && !o.IsAsset)
                    foreach (var c in o.components.OfType<T>().ToList()) yield return c;
        }

        static MethodInfo Find(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return messages[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static void Send(GameObject go, string message, object arg)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) Call(mb, message, arg);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building || !go.activeInHierarchy || go.IsAsset) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.awoken && !mb.destroyed && go.activeInHierarchy)
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
            foreach (var child in go.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        static void CallAll(string name, bool starting = false)
        {
            foreach (var o in objects.ToList())
                foreach (var mb in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed || !mb.enabled || !mb.awoken || !o.activeInHierarchy || o.IsAsset || mb.started != !starting) continue;
                    if (starting) mb.started = true;
                    Call(mb, name);
                }
        }

        internal static void Frame()
        {
            frame++;
            Input.BeginFrame();
            Time.deltaTime = Time.frameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Destroys();
            CallAll("Start", true);
            // FixedUpdate and the physics step run exactly once per frame with that frame's
            // deltaTime. Unity runs them zero or more times per frame on a fixed timestep. At
            // timeScale 0 both skip them.
            if (Time.deltaTime > 0)
            {
                CallAll("FixedUpdate");
                Physics2D.Step(Time.deltaTime);
            }
            CallAll("Update");
            RunCoroutines(false);
            CallAll("LateUpdate");
            RunCoroutines(true);
            Destroys();
            if (pendingScene is var (name, op))
            {
                pendingScene = null;
                LoadScene(name, op);
            }
            Input.EndFrame();
        }

        static void Destroys()
        {
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        static bool endOfFramePhase;
        static void RunCoroutines(bool endOfFrame)
        {
            endOfFramePhase = endOfFrame;
            coroutines.RemoveAll(c => c.done);
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if ((c.wait is WaitForEndOfFrame) != endOfFrame || frame < c.readyFrame) continue;
                bool ready = c.wait switch
                {
                    WaitForSeconds _ => Time.time >= c.resumeAt,
                    WaitUntil w => w.predicate(),
                    Coroutine other => other.done,
                    AsyncOperation a => a.isDone,
                    _ => true
                };
                if (ready) Step(c);
            }
            endOfFramePhase = false;
        }

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = top.Current;
                c.readyFrame = frame + 1;
                if (c.wait is WaitForSeconds s) c.resumeAt = Time.time + s.seconds;
                if (c.wait is WaitForEndOfFrame && !endOfFramePhase) c.readyFrame = frame;
                return;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            foreach (var mb in (obj as GameObject)?.components.OfType<MonoBehaviour>().ToList() ?? new List<MonoBehaviour> { obj as MonoBehaviour })
                if (mb != null && mb.awoken) Call(mb, "OnDestroy");
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (var c in go.components) c.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static void LoadScene(string name, AsyncOperation op = null)
        {
            foreach (var o in objects.Where(o => o.transform.parentT is null && !o.keep && !o.prefab).ToList()) DestroyNow(o);
            sceneName = name;
            building = true;
            try
            {
                if (builders.TryGetValue(name, out var build)) build();
                else otherBuilder?.Invoke(name);
            }
            finally { building = false; }
            foreach (var o in objects.Where(o => o.transform.parentT is null).ToList()) AwakeTree(o);
            SceneManager.Raise(new Scene { name = name });
            if (op != null) { op.isDone = true; op.progress = 1; }
        }

        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject Shell(GameObject g)
            {
                var copy = new GameObject(true) { name = g.name, tag = g.tag, layer = g.layer, active = g.active };
                map[g] = copy;
                objects.Add(copy);
                foreach (var c in g.components) map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                foreach (var child in g.transform.children)
                {
                    var t = Shell(child.gameObject).transform;
                    t.parentT = copy.transform;
                    copy.transform.children.Add(t);
                }
                return copy;
            }
            var root = Shell(source);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (parent != null)
            {
                root.transform.parentT = parent;
                parent.children.Add(root.transform);
            }
            if (placed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            AwakeTree(root);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly || !typeof(Component).IsAssignableFrom(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(engineType ? !f.IsDefined(typeof(NonSerializedAttribute)) : Serialized(f))) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        // The fields the engine's serializer keeps: public or [SerializeField], and not [NonSerialized].
        static bool Serialized(FieldInfo f) => !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        // As the engine's serializer does, a new component's serialized fields are never null: arrays, lists,
        // strings and [Serializable] classes get empty values.
        internal static void Fill(object o, int depth)
        {
            for (var t = o.GetType(); depth < 8 && t != null && t.Assembly != typeof(Engine).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(o) != null || !Serialized(f)) continue;
                    var ft = f.FieldType;
                    object v = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
                        : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(ft)
                        : ft.IsDefined(typeof(SerializableAttribute), false) && ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(ft) : null;
                    if (v == null) continue;
                    f.SetValue(o, v);
                    if (!(v is string || v is IList)) Fill(v, depth + 1);
                }
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            // Unity does not serialize delegate fields, so its clones would not carry them. Here a
            // public delegate is copied, and it is rebound to the clone when its target is one of
            // the cloned objects.
            if (v is Delegate d) return d.Target != null && map.TryGetValue(d.Target, out var target) ? Delegate.CreateDelegate(d.GetType(), target, d.Method) : d;
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            var type = v.GetType();
            if (v is Array a)
            {
                var arr = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = arr;
                for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                return arr;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[v] = copy;
                foreach (var item in list) copy.Add(Copy(item, map));
                return copy;
            }
            // Dictionaries are copied entry by entry, without cloning keys or values. Unity does
            // not serialize dictionaries, so its clone would keep only what the new component's
            // field initializers give.
            if (v is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy[e.Key] = e.Value;
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true)
            {
                var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
        /// <summary>
        /// The scene loads at the end of the current frame, after LateUpdate and the end-of-frame
        /// coroutines, and op completes at that point. Unity loads over later frames and reports
        /// progress along the way.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.pendingScene = (sceneName, op);
            return op;
        }
        internal static void Raise(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void Clear() => sceneLoaded = null;
    }
}
