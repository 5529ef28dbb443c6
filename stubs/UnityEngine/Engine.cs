// Stand-in for the Unity host's frame loop and scene manager. Not a Unity API: the player in
// example/ calls it to register scenes, run frames and give input. Every frame advances game time
// by a fixed 1/30 s, so runs are repeatable. Phases per frame: Start, Update, stand-in ticks
// (animation, tweens, camera, threads), coroutines, Invoke timers, LateUpdate, OnGUI, end of
// frame, Destroy, scene switch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(float at, Action act)> timers = new List<(float, Action)>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<GameObject> pending = new List<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> sceneOps = new List<AsyncOperation>();
        static int suspended;
        static string pendingScene;

        /// <summary>Objects made while this is above zero are assets (prefabs, bundle contents).</summary>
        public static bool BuildingAssets => assetDepth > 0;
        static int assetDepth;

        /// <summary>Stand-ins hook in here: Tick after Update, EndOfFrame after OnGUI.</summary>
        public static event Action Tick, EndOfFrame, Resetting;

        public static string SceneName { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static float Time { get; private set; }
        public static int FrameCount { get; private set; }

        /// <summary>Clears every object, scene and clock; the stand-ins reset their state too.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); coroutines.Clear(); timers.Clear(); destroyQueue.Clear(); pending.Clear(); scenes.Clear(); sceneOps.Clear();
            suspended = assetDepth = 0; pendingScene = null; SceneName = null; QuitRequested = false; Time = 0; FrameCount = 0;
            Input.Reset();
            Resetting?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Builds assets (prefabs) inside the action: they get no lifecycle and are in no scene.</summary>
        public static T Asset<T>(Func<T> build)
        {
            assetDepth++;
            try { return build(); } finally { assetDepth--; }
        }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) { objects.Add(go); if (suspended > 0) pending.Add(go); }
        }

        /// <summary>The live objects of the scene and those kept across scenes (no assets).</summary>
        public static IEnumerable<GameObject> AllObjects => objects.Where(g => !g.destroyed).ToList();

        internal static void Suspend() => suspended++;
        internal static void Resume()
        {
            if (--suspended > 0) return;
            var list = pending.ToList();
            pending.Clear();
            foreach (var go in list.Where(g => !g.destroyed && g.activeInHierarchy)) AwakeObject(go);
        }

        internal static void Added(Component c)
        {
            var go = c.gameObject;
            if (go.isAsset || suspended > 0 || !go.activeInHierarchy) return;
            AwakeComponent(c);
        }

        static void AwakeComponent(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || c.destroyed) return;
            b.awoken = true;
            Messages.Call(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy) Messages.Call(b, "OnEnable");
        }

        static void AwakeObject(GameObject go)
        {
            foreach (var c in go.components.ToList()) AwakeComponent(c);
        }

        /// <summary>An object became active in the hierarchy: Awake what never woke, OnEnable the rest.</summary>
        internal static void Activate(GameObject go)
        {
            if (go.isAsset || (suspended > 0 && pending.Contains(go))) return;
            foreach (var t in go.transform.Hierarchy().ToList())
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components.OfType<Behaviour>().ToList())
                {
                    if (!c.awoken) AwakeComponent(c);
                    else if (c.enabled) Messages.Call(c, "OnEnable");
                }
            }
        }

        internal static void Deactivating(GameObject go)
        {
            if (go.isAsset) return;
            foreach (var t in go.transform.Hierarchy().ToList())
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components.OfType<Behaviour>().Where(b => b.awoken && b.enabled).ToList())
                    Messages.Call(c, "OnDisable");
                coroutines.RemoveAll(r => r.owner.gameObject == t.gameObject && (r.done = true));
            }
        }

        internal static void QueueDestroy(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }
        internal static void Later(float seconds, Action act) => timers.Add((Time + seconds, act));

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivating(go);
                foreach (var t in go.transform.Hierarchy().ToList())
                {
                    foreach (var b in t.gameObject.components.OfType<Behaviour>().Where(b => b.awoken).ToList())
                        Messages.Call(b, "OnDestroy");
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    coroutines.RemoveAll(r => r.owner.gameObject == t.gameObject && (r.done = true));
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                objects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.enabled && c.gameObject.activeInHierarchy) Messages.Call(b, "OnDisable");
                    Messages.Call(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                coroutines.RemoveAll(r => r.owner == c && (r.done = true));
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                co.yieldFrame = FrameCount;
                if (y is WaitForSeconds w) co.resumeAt = Time + w.seconds;
                return;
            }
        }

        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        static bool Ready(Coroutine co)
        {
            switch (co.waitFor)
            {
                case WaitForSeconds _: return Time >= co.resumeAt - 1e-4f;
                case WaitForEndOfFrame _: return false;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WWW www: return www.isDone;
                default: return FrameCount > co.yieldFrame;
            }
        }

        static bool Alive(Coroutine co) => co.owner && co.owner.gameObject.activeInHierarchy;

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (!Alive(co)) { Finish(co); continue; }
                if (endOfFrame ? co.waitFor is WaitForEndOfFrame : Ready(co)) Step(co);
            }
        }

        // ---- the frame ----
        static IEnumerable<MonoBehaviour> Behaviours() =>
            AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Sends the message to every started, active and enabled behaviour.</summary>
        static void ForEach(string message)
        {
            foreach (var b in Behaviours())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Messages.Call(b, message);
        }

        public static void Frame()
        {
            Time += FrameTime;
            FrameCount++;
            Input.BeginFrame();
            foreach (var b in Behaviours().Where(b => b.awoken && !b.started && b.isActiveAndEnabled))
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                b.started = true;
                if (Messages.Call(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
            }
            ForEach("Update");
            Tick?.Invoke();
            RunCoroutines(false);
            foreach (var t in timers.Where(t => t.at <= Time + 1e-4f).ToList()) { timers.Remove(t); t.act(); }
            ForEach("LateUpdate");
            ForEach("OnGUI");
            EndOfFrame?.Invoke();
            RunCoroutines(true);
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadNow(s); }
            Input.EndFrame();
        }

        /// <summary>The app goes to the background and comes back.</summary>
        public static void Pause()
        {
            foreach (var b in Behaviours()) Messages.Call(b, "OnApplicationPause", true);
            Frame();
            foreach (var b in Behaviours()) Messages.Call(b, "OnApplicationPause", false);
        }

        // ---- scenes ----
        internal static AsyncOperation RequestScene(string name)
        {
            var op = new AsyncOperation();
            string key = SceneKey(name);
            if (key == null)
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return op;
            }
            pendingScene = key;
            sceneOps.Add(op);
            return op;
        }

        /// <summary>The scene of that name, else one that differs only by letter case.</summary>
        static string SceneKey(string name) =>
            scenes.ContainsKey(name) ? name : scenes.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Unloads every object not kept by DontDestroyOnLoad, builds the scene, then wakes it.</summary>
        public static void LoadNow(string name)
        {
            name = SceneKey(name) ?? throw new ArgumentException("no scene " + name);
            var build = scenes[name];
            foreach (var go in AllObjects.Where(g => g.transform.parentTransform == null && !g.persistent).ToList()) DestroyNow(go);
            SceneName = name;
            Console.WriteLine("[scene] " + SceneName);
            Suspend();
            try { build(); } finally { Resume(); }
            foreach (var op in sceneOps) op.Complete();
            sceneOps.Clear();
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity, where a loading scene reports
        /// values in between.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        internal AsyncOperation Complete() { isDone = true; return this; }
    }
}
