// Stand-in for the engine's runtime: the scene's objects, activation and messages found by name
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy), coroutines,
// destruction at the end of the frame, and the player loop that the host (example or tests) drives
// through EngineHost. Written from what the project's scripts rely on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        static readonly List<GameObject> s_Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Behaviour> s_PendingStart = new List<Behaviour>();
        static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static void EnterScene(GameObject go)
        {
            SetInScene(go, true);
            if (go.transform.m_Parent == null) AddRoot(go);
        }
        internal static void AddRoot(GameObject go) { if (!s_Roots.Contains(go)) s_Roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => s_Roots.Remove(go);
        internal static void SetInScene(GameObject go, bool inScene)
        {
            foreach (var g in Subtree(go, true)) g.m_InScene = inScene;
        }
        internal static GameObject[] Roots() => s_Roots.ToArray();
        internal static IEnumerable<GameObject> AllSceneObjects() => Roots().SelectMany(r => Subtree(r, true));

        /// <summary>Depth first, the object itself first; inactive branches are skipped unless asked for.</summary>
        internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
        {
            var stack = new Stack<Transform>();
            stack.Push(go.transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.m_Destroyed) continue;
                yield return t.gameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                    if (includeInactive || t.m_Children[i].gameObject.m_ActiveSelf) stack.Push(t.m_Children[i]);
            }
        }

        internal static RectTransform MakeRect(GameObject go)
        {
            if (go.m_Transform is RectTransform r) return r;
            var old = go.m_Transform;
            r = new RectTransform
            {
                m_GameObject = go, m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation,
                m_LocalScale = old.m_LocalScale, m_Parent = old.m_Parent
            };
            r.m_Children.AddRange(old.m_Children);
            foreach (var c in r.m_Children) c.m_Parent = r;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = r;
            go.m_Components[0] = r;
            go.m_Transform = r;
            old.m_Destroyed = true;
            return r;
        }

        /// <summary>Applies a change and sends Awake/OnEnable or OnDisable to what it activated or deactivated.</summary>
        internal static void ChangeActivation(GameObject go, Action change)
        {
            var before = new HashSet<GameObject>(Subtree(go, true).Where(g => g.activeInHierarchy));
            change();
            foreach (var g in Subtree(go, true).ToList())
            {
                bool now = g.activeInHierarchy, was = before.Contains(g);
                if (now && !was) foreach (var c in g.m_Components.ToArray()) Activate(c);
                else if (!now && was) foreach (var c in g.m_Components.ToArray()) Deactivate(c);
            }
        }

        internal static void Activate(Component c)
        {
            if (!(c is Behaviour b) || b.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                if (b is MonoBehaviour mb) s_Behaviours.Add(mb);
                Send(b, "Awake");
            }
            if (b.m_Enabled && b.isActiveAndEnabled)
            {
                Send(b, "OnEnable");
                QueueStart(b);
            }
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.m_Awoken && b.m_Enabled) Send(b, "OnDisable");
            if (c is MonoBehaviour mb) StopCoroutines(mb, _ => true);
        }

        internal static void QueueStart(Behaviour b)
        {
            if (!b.m_Started && !s_PendingStart.Contains(b)) s_PendingStart.Add(b);
        }

        static void RunPendingStarts()
        {
            for (int guard = 0; guard < 10 && s_PendingStart.Count > 0; guard++)
            {
                foreach (var b in s_PendingStart.ToArray())
                {
                    if (b.m_Destroyed) { s_PendingStart.Remove(b); continue; }
                    if (!b.isActiveAndEnabled) continue;
                    s_PendingStart.Remove(b);
                    b.m_Started = true;
                    Send(b, "Start");
                }
                if (s_PendingStart.All(b => !b.isActiveAndEnabled)) break;
            }
        }

        static MethodInfo FindMethod(Type t, string name, int argc)
        {
            if (s_Methods.TryGetValue((t, name, argc), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            return s_Methods[(t, name, argc)] = m;
        }

        /// <summary>Calls a message by name; an exception inside it is logged and the loop goes on, as in the engine.</summary>
        internal static bool Send(Component c, string method, params object[] args)
        {
            var m = FindMethod(c.GetType(), method, args.Length);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(c, args);
                // Any message that returns an IEnumerator is started as a coroutine here; Unity
                // runs Start and some event messages as coroutines, but not Awake or Update.
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        internal static void Broadcast(string method, params object[] args)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.isActiveAndEnabled && mb.m_Started) Send(mb, method, args);
        }

        internal static void SendToObject(GameObject go, string method, params object[] args)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.isActiveAndEnabled) Send(mb, method, args);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            s_DestroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (obj is GameObject go)
            {
                var all = Subtree(go, true).ToList();
                foreach (var g in all.Where(x => x.activeInHierarchy).ToList())
                    foreach (var c in g.m_Components.ToArray()) Deactivate(c);
                foreach (var g in all)
                    foreach (var c in g.m_Components.ToArray())
                        if (c is Behaviour b && b.m_Awoken) Send(b, "OnDestroy");
                var p = go.transform.m_Parent;
                if (p != null) p.m_Children.Remove(go.transform); else RemoveRoot(go);
                foreach (var g in all)
                {
                    g.m_Destroyed = true;
                    foreach (var c in g.m_Components) Forget(c);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                if (c.m_GameObject != null && c.m_GameObject.activeInHierarchy) Deactivate(c);
                if (c is Behaviour b && b.m_Awoken) Send(b, "OnDestroy");
                c.m_GameObject?.m_Components.Remove(c);
                Forget(c);
            }
            else obj.m_Destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb) { s_Behaviours.Remove(mb); StopCoroutines(mb, _ => true); }
            if (c is Behaviour b) s_PendingStart.Remove(b);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.m_SteppedFrame = Time.frameCount;
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) Finish(c);
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_Wait = cur;
                if (cur is WaitForSeconds w) c.m_WaitUntil = Time.time + w.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine c) { c.m_Done = true; s_Coroutines.Remove(c); }

        static bool Ready(Coroutine c)
        {
            switch (c.m_Wait)
            {
                case WaitForSeconds _: return Time.time >= c.m_WaitUntil - 1e-6f;
                case Coroutine other: return other.m_Done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded value, null included, resumes at the next frame's coroutine
                // pass after Update. In Unity, WaitForFixedUpdate resumes after FixedUpdate and
                // WaitForEndOfFrame at the end of the same frame.
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!c.m_Owner.IsAlive || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.m_SteppedFrame != Time.frameCount && Ready(c)) Step(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && which(c)) Finish(c);
        }

        internal static void Frame(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            while (s_MainThread.TryDequeue(out var a))
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            RunPendingStarts();
            // FixedUpdate and the physics step run exactly once per frame, whatever dt is; Unity
            // runs them zero or more times per frame to keep a fixed timestep.
            Broadcast("FixedUpdate");
            Physics.Step();
            if (Input.GetMouseButtonDown(0)) Physics.MouseDown();
            RunPendingStarts();
            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            // OnGUI is sent once per frame; Unity sends it at least once for layout and once for
            // repaint, and again for each input event.
            Broadcast("OnGUI");
            foreach (var d in s_DestroyQueue.ToArray())
                if (d.time <= Time.time + 1e-6f) { s_DestroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>Counts resets, so that replies to requests of an earlier world are dropped.</summary>
        internal static int s_Generation;

        /// <summary>Destroys the whole scene (OnDisable and OnDestroy run, so static events are left) and forgets pending work.</summary>
        internal static void Reset()
        {
            s_Generation++;
            foreach (var r in s_Roots.ToArray()) DestroyNow(r);
            s_Roots.Clear(); s_Behaviours.Clear(); s_PendingStart.Clear(); s_DestroyQueue.Clear(); s_Coroutines.Clear();
            while (s_MainThread.TryDequeue(out _)) { }
        }

        /// <summary>Destroys every root not kept with DontDestroyOnLoad (a single-mode scene load).</summary>
        internal static void UnloadScene()
        {
            foreach (var r in s_Roots.ToArray()) if (!r.m_DontDestroy) DestroyNow(r);
        }
    }

    /// <summary>
    /// The host's side of the engine stand-in (not a Unity API): the example and the tests use it to
    /// reset the world, run frames, feed input and read what the application asked of its host.
    /// </summary>
    public static class EngineHost
    {
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        public static bool LogToConsole = true;

        /// <summary>Web requests sent and not yet seen done by the frame loop.</summary>
        public static int PendingRequests => UnityEngine.Networking.UnityWebRequest.s_Pending;
        static string s_Assets;

        /// <summary>The project's Assets folder (Resources are read from its Resources folder).</summary>
        public static string AssetsPath
        {
            get
            {
                if (s_Assets != null) return s_Assets;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) return s_Assets = Path.Combine(d.FullName, "Assets");
                return s_Assets = Path.Combine(AppContext.BaseDirectory, "Assets");
            }
            set => s_Assets = value;
        }

        /// <summary>Starts a fresh, empty scene whose persistentDataPath is the given folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            World.Reset();
            Resources.ClearCache();
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Load();
            Time.Reset();
            Input.Reset();
            Screen.width = 1280;
            Screen.height = 720;
            OpenedUrls.Clear();
            QuitRequested = false;
        }

        public static void Frame(float deltaTime = 1f / 60f) => World.Frame(deltaTime);

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) World.Frame(deltaTime);
        }

        /// <summary>
        /// Runs frames until the condition holds (true) or the frames run out (false); real time passes
        /// between frames so network replies can arrive, and frames run while a request is pending
        /// (for up to a minute) do not count.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3000, float deltaTime = 1f / 60f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (PendingRequests > 0 && clock.Elapsed.TotalSeconds < 60) i--;
                World.Frame(deltaTime);
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>An object by its path of names from a root ("Canvas/LoginPanel/User"), inactive ones included.</summary>
        public static GameObject FindPath(string path)
        {
            var parts = path.Trim('/').Split('/');
            foreach (var root in World.Roots().Where(r => r.name == parts[0]))
            {
                var t = root.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>Queues an action for the start of the next frame (the main thread).</summary>
        public static void RunOnMainThread(Action action) => World.s_MainThread.Enqueue(action);

        public static void SetMousePosition(Vector3 p) => Input.s_HostMouse = p;
        public static void SetMouseButton(int button, bool down) => Input.s_HostButtons[button] = down;
        public static void SetKey(KeyCode key, bool down) { if (down) Input.s_HostKeys.Add(key); else Input.s_HostKeys.Remove(key); }
        public static void SetScroll(float amount) => Input.s_HostScroll = amount;
        public static void SetTouches(params Touch[] touches) => Input.s_HostTouches = touches;

        /// <summary>Presses and releases the left button at a screen point, one frame each.</summary>
        public static void Click(Vector3 screenPosition)
        {
            SetMousePosition(screenPosition);
            SetMouseButton(0, true);
            World.Frame(1f / 60f);
            SetMouseButton(0, false);
            World.Frame(1f / 60f);
        }

        /// <summary>Clicks where the main camera sees the centre of the object's collider (or its position).</summary>
        public static void ClickObject(GameObject go)
        {
            var col = go.GetComponent<Collider>();
            Click(Camera.main.WorldToScreenPoint(col != null ? col.bounds.center : go.transform.position));
        }

        /// <summary>Presses a key for one frame and releases it the next.</summary>
        public static void PressKey(KeyCode key)
        {
            SetKey(key, true);
            World.Frame(1f / 60f);
            SetKey(key, false);
            World.Frame(1f / 60f);
        }
    }
}
