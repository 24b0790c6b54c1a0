// Stands in for the Unity engine: the player loop, lifecycle messages, coroutines, Time, Debug, Application, JsonUtility and Resources.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // The host's frame loop: the player example and the tests call RunFrame (or Run, until Application.Quit).
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static bool quitRequested;
        public static bool HasQuit { get; private set; }
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static PlayerLoop() => SynchronizationContext.SetSynchronizationContext(context);

        public static void Run()
        {
            while (!HasQuit)
            {
                var start = clock.Elapsed.TotalSeconds;
                RunFrame();
                // A targetFrameRate of -1, the default, paces frames at 60 per second here,
                // whereas Unity's desktop player then runs as fast as it can unless vsync limits
                // it.
                var rest = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - (clock.Elapsed.TotalSeconds - start);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        public static void RunFrame(float deltaTime = -1f)
        {
            if (HasQuit) return;
            SynchronizationContext.SetSynchronizationContext(context);
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = deltaTime >= 0 ? deltaTime : (float)Math.Min(now - lastFrame, 1.0 / 3);
            lastFrame = now;
            Time.time += Time.deltaTime; Time.timeSinceLevelLoad += Time.deltaTime; Time.frameCount++;
            context.Pump();
            foreach (var mb in behaviours.ToList())
                if (!mb.dead && !mb.started && mb.isActiveAndEnabled) { mb.started = true; if (Send(mb, "Start") is IEnumerator e) Start(mb, e); }
            // Only Start, Update and LateUpdate are sent each frame; this stub never sends
            // FixedUpdate, which Unity calls on its fixed time step.
            Each("Update");
            StepAll(false);
            Each("LateUpdate");
            StepAll(true);
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList()) { destroyQueue.Remove(d); Object.DestroyImmediate(d.obj); }
            Input.EndFrame();
            if (!quitRequested) return;
            Application.RaiseQuitting();
            foreach (var mb in behaviours.ToList()) if (!mb.dead && mb.gameObject.activeInHierarchy) Send(mb, "OnApplicationQuit");
            foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) g.DestroyTree();
            HasQuit = true;
        }

        static void Each(string message) { foreach (var mb in behaviours.ToList()) if (!mb.dead && mb.started && mb.isActiveAndEnabled) Send(mb, message); }

        // Awake/OnEnable/OnDisable as the object's activity and the behaviours' enabled flags say.
        internal static void Refresh(GameObject g)
        {
            foreach (var mb in g.components.OfType<MonoBehaviour>().ToList())
            {
                bool active = g.activeInHierarchy;
                if (active && !mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
                bool on = !mb.dead && mb.isEnabled && g.activeInHierarchy;
                if (on && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
                else if (!on && mb.onEnabled)
                {
                    mb.onEnabled = false; Send(mb, "OnDisable");
                    if (!g.activeInHierarchy) mb.StopAllCoroutines();
                }
            }
            foreach (Transform c in g.transform) Refresh(c.gameObject);
        }

        internal static void Kill(MonoBehaviour mb)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
            if (mb.awoken) Send(mb, "OnDestroy");
            mb.StopAllCoroutines();
            mb.dead = true;
            behaviours.Remove(mb);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static object Send(object target, string message)
        {
            var key = (target.GetType(), message);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            try { return m?.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!"); return null; }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            routines.Add(c);
            Step(c);
            return c;
        }

        static void StepAll(bool endOfFrame)
        {
            foreach (var c in routines.ToList())
            {
                if (c.done) continue;
                var w = c.wait;
                bool ready = endOfFrame ? w is WaitForEndOfFrame
                    : !(w is WaitForEndOfFrame) && Time.frameCount > c.frame && (w is WaitForSeconds ? Time.time >= c.until : w is AsyncOperation a ? a.isDone : !(w is Coroutine o) || o.done);
                if (ready) Step(c);
            }
            routines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner.dead) { c.done = true; return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); c.done = c.stack.Count == 0; continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y; c.frame = Time.frameCount;
                if (y is WaitForSeconds s) c.until = Time.time + s.seconds;
                return;
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;
            internal void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var w); n--)
                    try { w.Item1(w.Item2); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; } = true;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Warning = 2, Log, Exception }
    public static class Debug
    {
        static void Write(LogType type, string text, string trace = "")
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(trace == "" ? text : text + "\n" + trace);
            Application.Report(text, trace, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Report(string text, string trace, LogType type) => logMessageReceived?.Invoke(text, trace, type);
        /// <summary>
        /// productName comes from the entry assembly and version is fixed at 1.0 unless set; Unity
        /// takes both from the player settings.
        /// </summary>
        public static string productName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Player";
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Fixed at WindowsPlayer unless set, whatever the host, where Unity reports the platform
        /// it runs on.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Stays reachable unless a caller sets it; Unity reflects the device's actual network
        /// state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        static string dataPath;
        /// <summary>
        /// This stub builds the folder from local application data and productName alone; Unity's
        /// Windows player uses the LocalLow folder with the company name and product name.
        /// </summary>
        public static string persistentDataPath => dataPath ?? (dataPath = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName)).FullName);
        public static void Quit() => PlayerLoop.quitRequested = true;
        public static event Action quitting;
        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    // Unity's serialization rule: public or [SerializeField] instance fields of serializable types; no properties.
    static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    // The engine's own components keep their whole state (Unity serializes it natively).
                    bool engine = t.Assembly == typeof(Object).Assembly && typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t)
                        && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
                    list.InsertRange(0, t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(f => engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType)));
                }
                return cache[type] = list.ToArray();
            }
        }
        static bool Serializable(Type t) =>
            t.IsArray ? Serializable(t.GetElementType()) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Serializable(t.GetGenericArguments()[0])
            : t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == typeof(Object).Assembly || typeof(Object).IsAssignableFrom(t)
              || t.IsSerializable && t.Namespace?.StartsWith("System") != true && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        static bool Fillable(Type t) => !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null || f.FieldType.IsValueType) continue;
                var t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Fillable(t) ? Activator.CreateInstance(t, true) : null;
                if (v == null) continue;
                f.SetValue(o, v);
                if (!(v is IList) && !(v is string)) FillDefaults(v, depth + 1);
            }
        }

        internal static object CloneFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Clone(f.GetValue(src), map));
            return dst;
        }
        static object Clone(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Clone(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Clone(e, map));
                    return list;
                case Events.UnityEventBase e: return e.CloneFor(t => map.TryGetValue(t, out var m) ? (Object)m : t);
                default: return v.GetType().IsValueType || !v.GetType().IsSerializable ? v : CloneFields(v, Activator.CreateInstance(v.GetType(), true), map);
            }
        }

        sealed class Contract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) => Fields(t).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms); p.Readable = p.Writable = true;
                p.ValueProvider = new NotNull(p.ValueProvider, p.PropertyType);
                return p;
            }
        }
        // Unity writes no nulls: a null string, array, list or serializable class is written empty.
        sealed class NotNull : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NotNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public object GetValue(object target) => inner.GetValue(target) ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Fillable(type) ? Activator.CreateInstance(type, true) : null);
            public void SetValue(object target, object value) => inner.SetValue(target, value);
        }
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new Contract(), ObjectCreationHandling = ObjectCreationHandling.Replace };
        internal static readonly JsonSerializer Json = JsonSerializer.Create(Settings);
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Serializer.Settings);
        /// <summary>
        /// This stub does not check the type, whereas Unity's FromJson rejects MonoBehaviour and
        /// ScriptableObject types, which need FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json) => (T)(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, typeof(T), Serializer.Settings));
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public override string ToString() => text;
    }

    // Assets from the Resources folder beside the app: images, text/bytes files, prefabs/ScriptableObjects in their JSON form, materials (.mat: a blank placeholder).
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static readonly string[] images = { ".png", ".jpg", ".jpeg" };
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (loaded.TryGetValue((path, type), out var hit) && hit) return hit;
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)).ToArray() : new string[0];
            var image = files.FirstOrDefault(f => images.Contains(Path.GetExtension(f).ToLowerInvariant()));
            var json = files.FirstOrDefault(f => Path.GetExtension(f) == ".json");
            bool mat = files.Any(f => Path.GetExtension(f) == ".mat");
            // Apart from GameObject, ScriptableObject, component, TextAsset and Object requests, a
            // path with no matching file still yields a blank new object (a 2 x 2 texture, a
            // sprite on one, a material or a default instance of a concrete type), whereas Unity's
            // Resources.Load returns null for a missing asset.
            Object o = null;
            if (type == typeof(TextAsset) || type == typeof(Object) && image == null && json == null && !mat) o = files.Length > 0 ? new TextAsset(File.ReadAllBytes(files[0])) : null;
            else if (typeof(Texture).IsAssignableFrom(type) || typeof(Sprite) == type || type == typeof(Object) && image != null)
            {
                var tex = new Texture2D(2, 2);
                if (image != null) tex.LoadImage(File.ReadAllBytes(image));
                o = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            else if (json != null)
            {
                var j = JObject.Parse(File.ReadAllText(json));
                if (j["components"] != null || j["children"] != null)
                {
                    var refs = new List<Action>();
                    var go = Build(j, refs, null);
                    foreach (var r in refs) r();
                    o = go;
                }
                else o = ScriptableObject.Create(FindType((string)j["type"]), so => SetFields(so, j["fields"] as JObject, null));
            }
            else if (typeof(Material) == type || mat) o = new Material(Shader.Find("Standard"));
            else if (type != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) o = (Object)Activator.CreateInstance(type, true);
            if (o is null) return null;
            o.name = Path.GetFileName(path);
            return loaded[(path, type)] = o;
        }
        /// <summary>
        /// Nothing is unloaded and the operation is done at once, and loaded objects stay cached;
        /// Unity frees assets no longer referenced over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name) => types.TryGetValue(name, out var t) ? t
            : types[name] = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null) ?? throw new TypeLoadException(name);

        static GameObject Build(JObject j, List<Action> refs, GameObject root)
        {
            var go = new GameObject((string)j["name"] ?? "", true) { selfActive = (bool?)j["active"] ?? true, tag = (string)j["tag"] ?? "Untagged", layer = (int?)j["layer"] ?? 0 };
            root = root ?? go;
            foreach (JObject c in j["components"] ?? new JArray())
            {
                var t = FindType((string)c["type"]);
                var comp = t == typeof(Transform) ? go.transform : go.AddRaw(t);
                if (comp is Behaviour b) b.isEnabled = (bool?)c["enabled"] ?? true;
                var r = root;
                refs.Add(() => SetFields(comp, c["fields"] as JObject, r));
            }
            foreach (JObject child in j["children"] ?? new JArray()) Build(child, refs, root).transform.SetParent(go.transform, false);
            return go;
        }

        static void SetFields(object target, JObject fields, GameObject root)
        {
            foreach (var p in fields?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var f = Serializer.Fields(target.GetType()).FirstOrDefault(x => x.Name == p.Name);
                var prop = f == null ? target.GetType().GetProperty(p.Name) : null;
                var ft = f?.FieldType ?? prop?.PropertyType ?? throw new MissingFieldException(target.GetType().Name, p.Name);
                var value = Value(p.Value, ft, root);
                if (f != null) f.SetValue(target, value); else prop.SetValue(target, value);
            }
        }

        static object Value(JToken v, Type type, GameObject root)
        {
            if (v.Type == JTokenType.String && ((string)v).StartsWith("#")) return Ref(((string)v).Substring(1), type, root);
            // A UnityEvent's persistent listeners: ["#Child/Path/TypeName.Method", ...] (the root itself: "#/TypeName.Method").
            if (typeof(Events.UnityEventBase).IsAssignableFrom(type) && v is JArray calls)
            {
                var e = (Events.UnityEventBase)Activator.CreateInstance(type, true);
                foreach (string c in calls) { int dot = c.LastIndexOf('.'); e.persistent.Add(((Object)Ref(c.Substring(1, dot - 1), typeof(Object), root), c.Substring(dot + 1))); }
                return e;
            }
            if (v is JArray a && a.Count > 0 && a.All(e => e.Type == JTokenType.String && ((string)e).StartsWith("#")))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var arr = Array.CreateInstance(et, a.Count);
                for (int i = 0; i < a.Count; i++) arr.SetValue(Value(a[i], et, root), i);
                return type.IsArray ? arr : Activator.CreateInstance(type, arr);
            }
            return v.ToObject(type, Serializer.Json);
        }

        // "#Child/Path/TypeName": a component of a child; "#Child/Path/" or "#Child": the child GameObject (or its Transform).
        static object Ref(string s, Type type, GameObject root)
        {
            int i = s.LastIndexOf('/');
            string path = i < 0 ? s : s.Substring(0, i), name = i < 0 ? "" : s.Substring(i + 1);
            var t = path == "" ? root.transform : root.transform.Find(path) ?? throw new ArgumentException("No child " + path + " in " + root.name);
            if (name != "") return t.gameObject.components.First(c => c.GetType().Name == name);
            return type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(type);
        }
    }
}
