// Part of the stand-in for Unity's engine: Engine is not a Unity class. It is the host's handle on
// the stand-in: it owns the world (the live objects, behaviours, coroutines, invokes, pending
// destroys), runs one frame per Step() in Unity's order, builds scenes the host registered, holds the
// settings the host chooses (screen, platform, language, reachability, data folder, resources
// folder), the input of the current frame, and the log that Debug and the other stand-ins write to.
//
// Frame order in Step(): scenes loaded asynchronously are built; Start for behaviours that have not
// started; fixed steps (FixedUpdate, then Physics.ProcessTriggers) for the scaled time accumulated;
// Update; invokes due; coroutines resumed; the animation pass (the Animations'
// clip positions, then OnAnimatorIK to the behaviours on objects with an enabled Animator); LateUpdate; OnGUI; pending
// destroys; then time advances by a fixed frame step of 0.02 s (times Time.timeScale) and the input
// of this frame becomes the previous frame's (GetMouseButtonDown and GetMouseButtonUp compare the two). Input stays
// as the host set it until the host changes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal const float FrameStep = 0.02f;

        // The world.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static List<GameObject> pendingObjects = new List<GameObject>();
        internal static int buildDepth, prefabDepth;
        internal static long seq;
        static string buildScene, activeScene = "";
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly HashSet<string> loadedScenes = new HashSet<string>();
        static readonly List<(string name, bool single, AsyncOperation op)> sceneLoads = new List<(string, bool, AsyncOperation)>();

        // Time.
        internal static double time, unscaledTime, levelTime, fixedAccumulator;
        internal static int frameCount;
        internal static float timeScale = 1f, fixedDeltaTime = FrameStep, frameDelta = FrameStep;
        internal static bool inFixed;

        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public double due;
            public long seq;
        }

        // Settings the host chooses.
        public static string ResourcesPath { get; set; }
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string PersistentDataPath { get; set; }
        public static bool IsEditor { get; set; }
        public static int ScreenWidth { get; set; } = 720;
        public static int ScreenHeight { get; set; } = 1280;
        public static bool QuitRequested { get; set; }

        // The log: every Debug call, OpenURL and what other stand-ins report.
        public static event Action<string, string> Logged;
        public static List<string> LogHistory { get; } = new List<string>();

        // Raised by Reset() so other stand-in parts can clear their own state.
        public static event Action Resetting;

        public static void Log(string kind, string message)
        {
            LogHistory.Add(kind + ": " + message);
            Logged?.Invoke(kind, message);
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            ResourceLoader.Clear();
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            destroys.Clear(); pendingObjects.Clear(); scenes.Clear(); sceneLoads.Clear(); loadedScenes.Clear();
            buildDepth = prefabDepth = 0;
            buildScene = null; activeScene = "";
            time = unscaledTime = levelTime = fixedAccumulator = 0;
            frameCount = 0;
            timeScale = 1f; fixedDeltaTime = FrameStep; frameDelta = FrameStep; inFixed = false;
            Input.Clear();
            LogHistory.Clear();
            ResourcesPath = null; PersistentDataPath = null; IsEditor = false; QuitRequested = false;
            Platform = RuntimePlatform.Android; SystemLanguage = SystemLanguage.English;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            ScreenWidth = 720; ScreenHeight = 1280;
            Resetting?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Builds the named scene at once, replacing everything in the world (Unity's single mode).
        public static void LoadScene(string name)
        {
            // An unregistered name throws ArgumentException here, whereas Unity's
            // SceneManager.LoadScene logs an error that the scene has not been added to the build
            // settings and loads nothing.
            if (!scenes.ContainsKey(name)) throw new ArgumentException("No scene registered as '" + name + "'");
            // The scene is built before this call returns; Unity's LoadScene only completes in the
            // next frame, so there the old scene's objects still exist until then.
            BuildScene(name, true);
        }

        internal static AsyncOperation LoadSceneAsync(string name, bool single)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            sceneLoads.Add((name, single, op));
            return op;
        }

        internal static bool UnloadScene(string name)
        {
            if (!loadedScenes.Remove(name)) return false;
            foreach (GameObject g in objects.Where(g => g.scene == name && g.transform.parentT == null).ToArray()) DestroyNow(g);
            return true;
        }

        static void BuildScene(string name, bool single)
        {
            if (single)
            {
                foreach (GameObject g in objects.Where(g => g.transform.parentT == null).ToArray()) DestroyNow(g);
                activeScene = name;
                levelTime = 0;
                loadedScenes.Clear();
            }
            loadedScenes.Add(name);
            string outer = buildScene;
            buildScene = name;
            buildDepth++;
            try { scenes[name](); }
            finally { buildDepth--; buildScene = outer; }
            if (buildDepth == 0) ActivatePending();
        }

        public static void Step()
        {
            frameCount++;
            frameDelta = FrameStep * timeScale;
            foreach (var load in sceneLoads.ToArray())
            {
                sceneLoads.Remove(load);
                BuildScene(load.name, load.single);
                load.op.isDone = true;
            }
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !mb.enableSent || mb.destroyed) continue;
                    mb.started = any = true;
                    Send(mb, "Start", null, false);
                }
                if (!any) break;
            }
            fixedAccumulator += frameDelta;
            // At most 50 fixed steps run per frame; Unity instead limits the catch-up by
            // Time.maximumDeltaTime. With the 0.02 s frame and timeScale 1, one step runs per
            // frame; timeScale 3 adds 0.06 and gives three steps, leaving about 0.
            for (int n = 0; fixedDeltaTime > 0 && fixedAccumulator >= fixedDeltaTime - 1e-6 && n < 50; n++)
            {
                fixedAccumulator -= fixedDeltaTime;
                inFixed = true;
                try
                {
                    SendToAll("FixedUpdate");
                    Physics.ProcessTriggers();
                }
                catch (Exception e) { Debug.LogException(e); }
                finally { inFixed = false; }
            }
            SendToAll("Update");
            RunDue(invokes);
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && Ready(c)) Advance(c);
            coroutines.RemoveAll(c => c.done);
            foreach (Animation a in Object.FindObjectsOfType<Animation>())
                a.Apply();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.enableSent && !mb.destroyed && mb.go.components.Any(c => c is Animator a && a.enabled))
                    Send(mb, "OnAnimatorIK", 0, true);
            SendToAll("LateUpdate");
            SendToAll("OnGUI");
            for (int pass = 0; pass < 100; pass++)
            {
                var due = destroys.Where(d => d.due <= time + 1e-6).ToArray();
                if (due.Length == 0) break;
                destroys.RemoveAll(d => d.due <= time + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
            time += frameDelta;
            levelTime += frameDelta;
            unscaledTime += FrameStep;
            Input.EndFrame();
        }

        // Steps frames for that many seconds of frame time (unscaled, so it ends when timeScale is 0).
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames; i++) Step();
        }

        // Input of the current frame.
        public static void SetTouches(params Touch[] touches) => Input.touchesNow = (Touch[])(touches ?? new Touch[0]).Clone();

        public static void SetMouse(Vector3 position, bool left, bool right = false, bool middle = false)
        {
            Input.mousePos = position;
            Input.mouseNow[0] = left; Input.mouseNow[1] = right; Input.mouseNow[2] = middle;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.keysNow.Add(key); else Input.keysNow.Remove(key);
        }

        public static void SetAcceleration(Vector3 acceleration) => Input.accel = acceleration;

        // ---- the world's inner workings, for the other parts of the stand-in ----

        internal static void Register(GameObject go)
        {
            if (prefabDepth > 0) return;
            go.inWorld = true;
            go.scene = buildScene ?? activeScene;
            objects.Add(go);
            if (buildDepth > 0)
            {
                go.pending = true;
                pendingObjects.Add(go);
            }
        }

        static void ActivatePending()
        {
            List<GameObject> list = pendingObjects;
            pendingObjects = new List<GameObject>();
            var set = new HashSet<GameObject>(list);
            foreach (GameObject go in list) go.pending = false;
            foreach (GameObject go in list)
                if (go.transform.parentT == null || !set.Contains(go.transform.parentT.go)) RefreshTree(go);
        }

        internal static void RefreshTree(GameObject go)
        {
            RefreshObject(go);
            foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.go);
        }

        // Brings the behaviours of one object in line with its state: Awake once when it is first
        // active in the world, OnEnable/OnDisable as it becomes or stops being enabled and active;
        // an inactive object's coroutines stop.
        internal static void RefreshObject(GameObject go)
        {
            if (!go.inWorld || go.pending || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || mb.go != go) continue;
                if (!mb.awoken && go.activeInHierarchy)
                {
                    mb.awoken = true;
                    Send(mb, "Awake", null, false);
                }
                bool want = mb.awoken && mb.enabledField && !mb.destroyed && go.activeInHierarchy;
                if (want == mb.enableSent) continue;
                mb.enableSent = want;
                Send(mb, want ? "OnEnable" : "OnDisable", null, false);
            }
            if (!go.activeInHierarchy)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb) foreach (Coroutine co in mb.running.ToArray()) co.Finish();
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.enableSent && !mb.destroyed) Send(mb, message, null, false);
        }

        static void RunDue(List<Invocation> list)
        {
            Invocation[] due = list.Where(i => i.due <= time + 1e-5).OrderBy(i => i.due).ThenBy(i => i.seq).ToArray();
            foreach (Invocation i in due)
            {
                if (!list.Remove(i)) continue;   // cancelled meanwhile
                if (!i.target.destroyed)
                {
                    if (FindMethod(i.target.GetType(), i.method, false) == null)
                        Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
                    else Send(i.target, i.method, null, false);
                }
            }
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string, bool), (MethodInfo m, bool oneArg)> methodCache =
            new Dictionary<(Type, string, bool), (MethodInfo, bool)>();

        // A method of that name declared by the behaviour's class or its bases (any access), taking
        // one argument when one is given (else none).
        internal static MethodInfo FindMethod(Type type, string name, bool withArg) => Lookup(type, name, withArg).m;

        static (MethodInfo m, bool oneArg) Lookup(Type type, string name, bool withArg)
        {
            if (methodCache.TryGetValue((type, name, withArg), out var cached)) return cached;
            MethodInfo found = null;
            for (int want = withArg ? 1 : 0; want >= 0 && found == null; want--)
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == want);
            return methodCache[(type, name, withArg)] = (found, found != null && found.GetParameters().Length == 1);
        }

        internal static void Send(MonoBehaviour mb, string message, object arg, bool withArg)
        {
            var (m, oneArg) = Lookup(mb.GetType(), message, withArg);
            if (m == null) return;
            object result;
            try { result = m.Invoke(mb, oneArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
            catch (ArgumentException e) { Debug.LogException(e); return; }
            if (result is IEnumerator routine && mb.go != null && mb.go.activeInHierarchy) mb.StartCoroutine(routine);
        }

        // Calls the method on every behaviour of the object; no receiver is not an error.
        internal static void SendMessageTo(GameObject go, string message, object arg, bool withArg = true)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Send(mb, message, arg, withArg);
        }

        // ---- coroutines ----

        static bool Ready(Coroutine c)
        {
            if (frameCount <= c.yieldFrame) return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _: return time >= c.resumeTime - 1e-5;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                // Any other yielded value, null included, resumes at the next frame's coroutine
                // pass after Update. A yield of Unity's WaitForEndOfFrame or WaitForFixedUpdate
                // type would land here as well, although Unity resumes those at the end of the
                // same frame or after the next fixed step.
                default: return true;
            }
        }

        // Runs the coroutine to its next yield (a yielded IEnumerator runs nested, at once).
        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.Finish();
                    // Coroutines waiting for this one go on at once, as in Unity.
                    foreach (Coroutine waiter in coroutines.ToArray())
                        if (!waiter.done && waiter.waitFor == c && frameCount > waiter.yieldFrame) Advance(waiter);
                    return;
                }
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    c.Finish();
                    return;
                }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.yieldFrame = frameCount;
                if (y is WaitForSeconds w) c.resumeTime = time + w.seconds;
                return;
            }
        }

        // ---- destroying ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy the game object '" + obj.name + "' instead.");
                return;
            }
            destroys.Add((obj, time + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.dying) return;
                var tree = new List<GameObject>();
                Collect(go, tree);
                foreach (GameObject g in tree) g.dying = true;
                foreach (GameObject g in tree) ClearDying(g);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy", null, false);
                if (go.transform.parentT != null) RemoveRef(go.transform.parentT.children, go.transform);
                go.transform.parentT = null;
                foreach (GameObject g in tree) MarkDestroyed(g);
            }
            else if (obj is Transform) Destroy(obj, 0);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable", null, false); }
                    foreach (Coroutine co in mb.running.ToArray()) co.Finish();
                    if (mb.awoken) Send(mb, "OnDestroy", null, false);
                    RemoveRef(behaviours, mb);
                }
                if (c.go != null) RemoveRef(c.go.components, c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        // OnDisable for the enabled behaviours of an object being destroyed, and its coroutines stop.
        static void ClearDying(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                foreach (Coroutine co in mb.running.ToArray()) co.Finish();
                if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable", null, false); }
            }
        }

        // Removal by reference: destroyed objects compare equal to each other (Unity's null).
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.transform.children) Collect(t.go, into);
        }

        internal static void MarkDestroyed(GameObject go)
        {
            if (go.destroyed) return;
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    foreach (Coroutine co in mb.running.ToArray()) co.Finish();
                    RemoveRef(behaviours, mb);
                }
            }
            RemoveRef(objects, go);
            RemoveRef(pendingObjects, go);
            foreach (Transform t in go.transform.children) MarkDestroyed(t.go);
        }

        // ---- finding ----

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject clone;
            buildDepth++;
            try
            {
                clone = CloneTree(source, null, map, pairs);
                foreach (var (from, to) in pairs) Cloner.CopyFields(from, to, map);
            }
            finally { buildDepth--; }
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = placed ? position : source.transform.position;
            clone.transform.localRotation = placed ? rotation : source.transform.rotation;
            if (buildDepth == 0) ActivatePending();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, s = src.transform;
            if (parent != null)
            {
                t.parentT = parent.transform;
                parent.transform.children.Add(t);
            }
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in s.children) CloneTree(child.go, go, map, pairs);
            return go;
        }
    }

    // Copies a component's state into its clone as Unity's serialization does: for the engine's own
    // components every field but the base bookkeeping; for the game's scripts the public fields and
    // [SerializeField] ones of serializable types. References into the cloned hierarchy point at the
    // clones; arrays and lists are copied.
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == engine;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engineType ? !NotSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
                        f.SetValue(to, Copy(f.GetValue(from), map, 0));
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
        }

        static bool NotSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

        static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !NotSerialized(f) && Serializable(f.FieldType, 0);

        static bool Serializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nesting is limited only after the primitive and string check, so an int[][] or
            // List<List<int>> field counts as serializable here and is copied, while Unity's
            // serializer skips nested collections.
            if (typeof(Delegate).IsAssignableFrom(t) || depth > 1) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (t.IsValueType && t.Assembly == engine) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the clone; Unity's serializer instead gives a null
                // field of a [Serializable] class type a new default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object clone) ? clone : o;
                case string _: return v;
                case Array a when a.Rank == 1:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return arr;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in list) copy.Add(Copy(e, map, depth + 1));
                    return copy;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.Assembly == engine || depth > 7 || !Serializable(t, 0)) return v;
            object result = t.IsValueType ? v : Activator.CreateInstance(t, true);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Serialized(f)) f.SetValue(result, Copy(f.GetValue(v), map, depth + 1));
            return result;
        }
    }
}
