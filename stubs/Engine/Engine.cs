// Stand-in for the engine (UnityEngine): the scene, the frame loop and the engine's static services
// (Time, Application, Debug, Resources, JsonUtility, Input, Physics, SystemInfo).
// Written from the project's callers; the engine itself is not available here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own hooks (NOT engine API): the start and the tests drive the simulated engine
    /// through these. The internal members below them are the stand-in's machinery.
    /// </summary>
    public static class Engine
    {
        // ---------------- hooks ----------------
        public static bool QuitRequested { get; internal set; }
        public static string ResourcesRoot { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        /// <summary>
        /// This path sits beside the program's own binary and can be reassigned. Unity's
        /// persistentDataPath is a fixed per-platform user folder that cannot be set.
        /// </summary>
        public static string PersistentDataPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PersistentData");
        public static string StreamingAssetsPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        /// <summary>First live scene object with that name active in the hierarchy, else the first inactive one, or null.</summary>
        public static GameObject Find(string name) =>
            objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy) ?? objects.FirstOrDefault(g => g.name == name);

        /// <summary>An asset object, outside the scene: no lifecycle, not found, not hit; Instantiate it to use it.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var g = new GameObject(name);
            MakeAsset(g);
            return g;
        }

        /// <summary>One frame: Starts, Updates, coroutines, tweens, LateUpdates, deferred destroys; then the clock moves 1/60 s.</summary>
        public static void RunFrame()
        {
            ApplyInput();
            foreach (var mb in Behaviours())
                if (!mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.started = true; Call(mb, "Start"); }
            foreach (var mb in Behaviours())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "Update");
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (frame >= co.waitFrame && time + 1e-6 >= co.waitTime && (co.waitFor == null || co.waitFor.done)) Step(co);
            }
            DG.Tweening.DOTween.Step(Time.deltaTime);
            foreach (var mb in Behaviours())
                if (mb.started && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "LateUpdate");
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            keysThisFrame.Clear();
            mouseUpThisFrame = false;
            frame++;
            // The clock is the frame count divided by 60, so each frame moves it exactly 1/60 s
            // however much real time has passed. In Unity a frame lasts as long as it really took.
            time = frame / 60.0;
        }

        /// <summary>Destroys every object (OnDisable, OnDestroy), as the engine does when the program ends.</summary>
        public static void Shutdown()
        {
            DestroyAll();
            coroutines.Clear();
            pendingDestroy.Clear();
        }

        /// <summary>Back to an empty scene: objects destroyed at once, clock 0, no quit, no input, no tweens.</summary>
        public static void Reset()
        {
            Shutdown();
            objects.Clear();
            components.Clear();
            prefabCache.Clear();
            DG.Tweening.DOTween.Clear();
            frame = 0;
            time = 0;
            QuitRequested = false;
            pendingKeys.Clear();
            keysThisFrame.Clear();
            if (InputSystem.Keyboard.current == null) InputSystem.Keyboard.current = new InputSystem.Keyboard();
            pendingMouse = null;
            mouseHeld = mouseUpThisFrame = false;
            mousePosition = Vector3.zero;
        }

        /// <summary>"enter" or "escape": wasPressedThisFrame is true during the next RunFrame only.</summary>
        public static void PressKey(string name) => pendingKeys.Add(name.ToLowerInvariant());

        /// <summary>Sets the mouse position now; down true holds button 0 from the next frame, false releases it there.</summary>
        public static void SetMouse(float x, float y, bool? down)
        {
            mousePosition = new Vector3(x, y, 0);
            if (down.HasValue) pendingMouse = down;
        }

        /// <summary>Calls OnApplicationPause(paused) on every component of the live objects that has it.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in Behaviours()) if (!mb.destroyed) Call(mb, "OnApplicationPause", paused);
        }

        // ---------------- scene ----------------
        internal static readonly List<GameObject> objects = new List<GameObject>();      // live scene objects
        internal static readonly List<Component> components = new List<Component>();     // their components
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
        static long nextSeq;
        static bool immediate;
        internal static int frame;
        internal static double time;

        static List<MonoBehaviour> Behaviours() => components.OfType<MonoBehaviour>().ToList();

        internal static void Register(GameObject g) { if (!g.isAsset) objects.Add(g); }
        internal static void Register(Component c)
        {
            c.seq = ++nextSeq;
            if (!c.m_gameObject.isAsset) components.Add(c);
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t) { list.Add(t.gameObject); foreach (var ch in t.children) Walk(ch); }
            Walk(root.transform);
            return list;
        }

        internal static void MakeAsset(GameObject g)
        {
            foreach (var go in Subtree(g))
            {
                go.isAsset = true;
                objects.Remove(go);
                foreach (var c in go.components) components.Remove(c);
            }
        }

        internal static void MakeLive(GameObject g)
        {
            foreach (var go in Subtree(g))
            {
                go.isAsset = false;
                objects.Add(go);
                components.AddRange(go.components);
            }
        }

        internal static Component ReplaceTransform(GameObject g)
        {
            var old = g.m_transform;
            var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
            rt.m_gameObject = g;
            rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.children[old.m_parent.children.IndexOf(old)] = rt;
            foreach (var ch in old.children) { ch.m_parent = rt; rt.children.Add(ch); }
            old.children.Clear();
            g.components[g.components.IndexOf(old)] = rt;
            g.m_transform = rt;
            int i = components.IndexOf(old);
            rt.seq = old.seq;
            if (i >= 0) components[i] = rt;
            old.destroyed = true;
            return rt;
        }

        // ---------------- lifecycle ----------------
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && (name == "OnApplicationPause" ? x.GetParameters().Length == 1 : x.GetParameters().Length == 0));
            methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a lifecycle message if the behaviour has it. Exceptions are logged and the frame goes on, as in the engine.</summary>
        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try { m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void CallEnable(MonoBehaviour mb) { if (!mb.enableCalled) { mb.enableCalled = true; Call(mb, "OnEnable"); } }
        internal static void CallDisable(MonoBehaviour mb) { if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); } }

        /// <summary>The component's object has become active in the hierarchy (or the component was just added to one).</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            // As the engine does on entering play, each behaviour hears OnApplicationPause(false) just after its Awake.
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); if (!mb.destroyed) Call(mb, "OnApplicationPause", false); }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) CallEnable(mb);
        }

        internal static List<(GameObject, bool)> ActivitySnapshot(GameObject root) =>
            Subtree(root).Select(g => (g, g.activeInHierarchy)).ToList();

        internal static void ApplyActivityChanges(List<(GameObject, bool)> before)
        {
            foreach (var (g, was) in before)
            {
                if (g.destroyed || g.activeInHierarchy == was) continue;
                foreach (var c in g.components.ToList())
                {
                    if (!(c is MonoBehaviour mb)) continue;
                    if (g.activeInHierarchy) Activate(mb);
                    else { CallDisable(mb); StopCoroutines(mb); }
                }
            }
        }

        // ---------------- destroy ----------------
        internal static void DestroyDeferred(Object o)
        {
            if (o is null || o.destroyed) return;
            if (immediate) DestroyNow(o);
            else if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g) DestroyObject(g);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c) DestroyComponent(c);
            else o.destroyed = true;
        }

        static void DestroyObject(GameObject g)
        {
            var sub = Subtree(g);
            foreach (var go in sub)
                if (go.activeInHierarchy) foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) CallDisable(mb);
            foreach (var go in sub)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
            g.transform.m_parent?.children.Remove(g.transform);
            g.transform.m_parent = null;
            foreach (var go in sub)
            {
                go.destroyed = true;
                objects.Remove(go);
                foreach (var c in go.components) { c.destroyed = true; components.Remove(c); if (c is MonoBehaviour mb) StopCoroutines(mb); }
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                CallDisable(mb);
                if (mb.awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c.destroyed = true;
            c.m_gameObject.components.Remove(c);
            components.Remove(c);
        }

        static void DestroyAll()
        {
            immediate = true;
            try
            {
                foreach (var g in objects.Where(o => o.transform.m_parent == null).ToList()) DestroyNow(g);
                foreach (var g in objects.ToList()) DestroyNow(g);
            }
            finally { immediate = false; }
        }

        // ---------------- instantiate ----------------
        internal static T Clone<T>(T original, Transform parent, bool setPose, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject CopyTree(GameObject s, Transform parentCopy)
            {
                var d = new GameObject(s.name, s.m_transform.GetType()) { tag = s.tag, layer = s.layer };
                d.m_activeSelf = s.m_activeSelf;
                map[s] = d;
                Transform st = s.m_transform, dt = d.m_transform;
                map[st] = dt;
                dt.m_localPosition = st.m_localPosition; dt.m_localRotation = st.m_localRotation; dt.m_localScale = st.m_localScale;
                if (st is RectTransform sr && dt is RectTransform dr) { dr.sizeDelta = sr.sizeDelta; dr.pivot = sr.pivot; }
                if (parentCopy != null) { dt.m_parent = parentCopy; parentCopy.children.Add(dt); }
                foreach (var c in s.components)
                {
                    if (c is Transform) continue;
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.m_gameObject = d;
                    d.components.Add(n);
                    Register(n);
                    map[c] = n;
                    pairs.Add((c, n));
                }
                foreach (var ch in st.children.ToList()) CopyTree(ch.gameObject, dt);
                return d;
            }
            var root = CopyTree(srcGo, null);
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            root.name = srcGo.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, false);
            if (setPose) { root.transform.position = position; root.transform.rotation = rotation; }
            foreach (var go in Subtree(root))
                if (go.activeInHierarchy) foreach (var c in go.components.ToList()) Activate(c);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        /// <summary>
        /// Copies what the engine would serialize: for the project's types the public (or
        /// [SerializeField]) fields; for the stand-in's own component types every field. Arrays and
        /// lists are copied; references into the copied hierarchy point at the copies; events start empty.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral || f.IsInitOnly) continue;
                    if (!own && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || typeof(Delegate).IsAssignableFrom(f.FieldType))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // The copy gets a fresh event with no listeners. Unity keeps a copied event's
                // persistent listeners, the ones set in the Inspector, and drops only those added
                // at run time with AddListener.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                // Any other reference is shared between the original and the copy, such as an
                // instance of a [Serializable] class held in a field. Unity serializes such a
                // field and gives the copy its own instance.
                default: return v;
            }
        }

        // ---------------- coroutines ----------------
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>Runs the coroutine to its next yield: null = next frame, WaitForSeconds = clock, IEnumerator = nested, Coroutine = wait for it.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFrame = frame + 1;
                co.waitTime = y is WaitForSeconds w ? time + w.seconds : 0;
                co.waitFor = y as Coroutine;
                return;
            }
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }
        internal static void StopCoroutine(Coroutine co) { if (co != null) Finish(co); }
        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, mb)).ToList()) Finish(co);
        }

        // ---------------- input ----------------
        static readonly HashSet<string> pendingKeys = new HashSet<string>();
        static readonly HashSet<string> keysThisFrame = new HashSet<string>();
        static bool? pendingMouse;
        internal static bool mouseHeld, mouseUpThisFrame;
        internal static Vector3 mousePosition;

        internal static bool KeyPressedThisFrame(string key) => keysThisFrame.Contains(key);

        static void ApplyInput()
        {
            keysThisFrame.Clear();
            keysThisFrame.UnionWith(pendingKeys);
            pendingKeys.Clear();
            if (pendingMouse == true) { mouseHeld = true; }
            else if (pendingMouse == false) { mouseHeld = false; mouseUpThisFrame = true; }
            pendingMouse = null;
        }

        // ---------------- resources ----------------
        static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".csv", ".bytes", ".html", ".htm", ".yaml", ".md", ".fnt" };

        internal static Object LoadResource(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var rel = path.Replace('\\', '/').Trim('/');
            int slash = rel.LastIndexOf('/');
            string dir = Path.Combine(ResourcesRoot, slash < 0 ? "" : rel.Substring(0, slash).Replace('/', Path.DirectorySeparatorChar));
            string baseName = slash < 0 ? rel : rel.Substring(slash + 1);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)
                            && (Path.GetFileNameWithoutExtension(f) == baseName || Path.GetFileName(f) == baseName))
                .OrderBy(f => f).ToList();
            // Only a request for TextAsset, GameObject or one of their base types can succeed. For
            // example, Resources.Load<Sprite> makes both flags false and returns null, unlike
            // Unity, which loads sprites, textures and other asset types.
            bool wantText = type.IsAssignableFrom(typeof(TextAsset)), wantObject = type.IsAssignableFrom(typeof(GameObject));
            foreach (var f in files)
            {
                bool isText = textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant());
                if (isText && wantText) return new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) };
            }
            foreach (var f in files)
            {
                bool isText = textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant());
                if (isText || !wantObject) continue;
                if (!prefabCache.TryGetValue(f, out var prefab)) prefabCache[f] = prefab = CreatePrefab(Path.GetFileNameWithoutExtension(f));
                return prefab;
            }
            return null;
        }

        // ---------------- physics ----------------
        /// <summary>
        /// Nearest enabled BoxCollider on an object active in the hierarchy, tested in the box's own
        /// space. A box that holds the ray's origin (entry behind the origin) is skipped, as are boxes
        /// behind the ray or beyond maxDistance.
        /// </summary>
        internal static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            double best = double.PositiveInfinity;
            BoxCollider bestBox = null;
            Vector3 o = ray.origin, d = ray.direction;
            if (d.sqrMagnitude < 1e-12f) return false;
            foreach (var c in components)
            {
                // Only BoxCollider is tested, so an object with any other collider type is never
                // hit, and no layer mask is applied. Unity's Physics.Raycast tests every enabled
                // collider and by default skips the Ignore Raycast layer.
                if (!(c is BoxCollider box) || !box.enabled || box.destroyed || !box.gameObject.activeInHierarchy) continue;
                var w2l = box.transform.WorldToLocal;
                w2l.MulPoint(o.x, o.y, o.z, out double ox, out double oy, out double oz);
                w2l.MulVector(d.x, d.y, d.z, out double dx, out double dy, out double dz);
                double[] lo = { box.center.x - Math.Abs(box.size.x) / 2.0, box.center.y - Math.Abs(box.size.y) / 2.0, box.center.z - Math.Abs(box.size.z) / 2.0 };
                double[] hi = { box.center.x + Math.Abs(box.size.x) / 2.0, box.center.y + Math.Abs(box.size.y) / 2.0, box.center.z + Math.Abs(box.size.z) / 2.0 };
                double[] os = { ox, oy, oz }, ds = { dx, dy, dz };
                double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(ds[i]) < 1e-15)
                    {
                        double eps = 1e-9 * Math.Max(1, Math.Abs(hi[i] - lo[i]));
                        if (os[i] < lo[i] - eps || os[i] > hi[i] + eps) miss = true;
                        continue;
                    }
                    double t1 = (lo[i] - os[i]) / ds[i], t2 = (hi[i] - os[i]) / ds[i];
                    if (t1 > t2) { var tt = t1; t1 = t2; t2 = tt; }
                    tmin = Math.Max(tmin, t1);
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax) miss = true;
                }
                if (miss || double.IsNaN(tmin) || tmin < 0 || tmin > maxDistance || tmin >= best) continue;
                best = tmin;
                bestBox = box;
            }
            if (bestBox == null) return false;
            // Only the collider, distance and point are filled in. Unity's hit also carries the
            // surface normal and more, which RaycastHit here does not have.
            hit = new RaycastHit { collider = bestBox, distance = (float)best, point = o + d * (float)best };
            return true;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is always 1/60 s. Unity's deltaTime is the measured length of the last frame,
        /// scaled by Time.timeScale.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        /// <summary>
        /// This follows the simulated frame clock and stands still between RunFrame calls. In Unity
        /// it reads real time since startup and keeps advancing even while the game is paused.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.time;
    }

    public static class Application
    {
        /// <summary>Only sets Engine.QuitRequested; the running method goes on and the start ends the loop after the frame.</summary>
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// This value is only stored and nothing here reads it. Unity uses it to decide whether the
        /// player keeps updating while the application lacks focus.
        /// </summary>
        public static bool runInBackground { get; set; }
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static string streamingAssetsPath => Engine.StreamingAssetsPath;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is always true here. Unity reports whether the current graphics device supports
        /// asynchronous GPU readback, which some platforms do not.
        /// </summary>
        public static bool supportsAsyncGPUReadback => true;
    }

    /// <summary>Every log call writes one line to standard output.</summary>
    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(object message)
        {
            lock (gate) { Console.WriteLine(message?.ToString() ?? "Null"); Console.Out.Flush(); }
        }
        public static void Log(object message) => Write(message);
        /// <summary>
        /// This writes the same plain line as Log. Unity marks the entry as an error and records a
        /// stack trace with it.
        /// </summary>
        public static void LogError(object message) => Write(message);
        public static void LogException(Exception exception) => Write(exception);
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset(string text) { m_text = text ?? ""; }
        public string text => m_text;
        public override string ToString() => m_text;
    }

    public static class Resources
    {
        /// <summary>A file under Engine.ResourcesRoot, path without extension (either slash); text files load as TextAsset, others as a blank prefab.</summary>
        public static T Load<T>(string path) where T : Object => Engine.LoadResource(path, typeof(T)) as T;
        public static Object Load(string path) => Engine.LoadResource(path, typeof(Object));
    }

    /// <summary>Public (and [SerializeField]) fields only, handed on to Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
    }

    public static class Input
    {
        public static Vector3 mousePosition => Engine.mousePosition;
        /// <summary>
        /// Only button 0 is simulated, so the right and middle buttons always read false here, for
        /// both held and released. Unity reports every mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && Engine.mouseHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && Engine.mouseUpThisFrame;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) =>
            Engine.Raycast(ray, out hitInfo, maxDistance);
    }
}
