// Stand-in for the Unity engine's player loop and object lifecycle (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly bool template;
        internal bool loading;
        internal SceneData(string name, bool template = false) { this.name = name; this.template = template; }
    }

    internal sealed class MainLoopContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override SynchronizationContext CreateCopy() => this;
        internal void Clear() => queue.Clear();

        internal void Drain()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                Engine.Guard(() => item.Item1(item.Item2));
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> live = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly SceneData templates = new SceneData("Prefabs", true);
        internal static readonly MainLoopContext context = new MainLoopContext();
        internal static SceneData dontDestroy = new SceneData("DontDestroyOnLoad");
        internal static SceneData activeScene = new SceneData("Untitled");
        internal static int buildingTemplates;
        internal static SceneData CreationScene => buildingTemplates > 0 ? templates : activeScene;
        [ThreadStatic] internal static GameObject constructingFor;

        // Hooks for the engine modules: input and GUI state per frame, and state to clear on a reset.
        internal static event Action FrameStarting, GuiStarting, Resetting;

        static readonly List<Object> pendingDestroy = new List<Object>();
        static List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static string pendingScene;
        static bool inFrame, loadingScene, quitSent;
        static double lastFrame = -1;

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Enter(Action body)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { body(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        internal static Component CreateComponent(Type type, GameObject go)
        {
            constructingFor = go;
            try { return (Component)Activator.CreateInstance(type, true); }
            finally { constructingFor = null; }
        }

        internal static void SetOwner(GameObject go, SceneData owner)
        {
            go.owner = owner;
            foreach (var child in go.transform.children)
                SetOwner(child.gameObject, owner);
        }

        internal static bool IsLive(GameObject go) => !go.destroyed && go.owner != null && !go.owner.template && !go.owner.loading;
        internal static bool Messaging(GameObject go) => IsLive(go) && go.activeInHierarchy;

        static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (messages.TryGetValue(key, out var found))
                return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
            return messages[key] = found;
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            var m = FindMessage(c.GetType(), message, args.Length);
            if (m == null)
                return;
            try
            {
                if (m.Invoke(c, args.Length == 0 ? null : args) is IEnumerator routine && c is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static void Awaken(Component c)
        {
            if (c.awoken)
                return;
            c.awoken = true;
            c.awakeFrame = Time.frameCount;
            live.Add(c);
            Send(c, "Awake");
        }

        internal static void Enable(Component c)
        {
            if (c.enabledCalled)
                return;
            c.enabledCalled = true;
            Send(c, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!c.enabledCalled)
                return;
            c.enabledCalled = false;
            Send(c, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!Messaging(go))
                    return;
                if (c.destroyed)
                    continue;
                Awaken(c);
                if (c.EnabledSelf && Messaging(go) && !c.destroyed)
                    Enable(c);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.active && Messaging(go))
                    Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                Disable(c);
            foreach (var co in coroutines)
                if (ReferenceEquals(co.owner.gameObject, go))
                    co.done = true;
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.active)
                    Deactivate(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void QueueDestroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
                return;
            if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (!pendingDestroy.Contains(obj))
                pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (Messaging(go))
                    Deactivate(go);
                DestroyTree(go);
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                Disable(c);
                if (c.awoken)
                    Send(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
                foreach (var co in coroutines)
                    if (ReferenceEquals(co.owner, c))
                        co.done = true;
            }
            else
                obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.awoken)
                    Send(c, "OnDestroy");
                c.destroyed = true;
            }
            foreach (var co in coroutines)
                if (ReferenceEquals(co.owner.gameObject, go))
                    co.done = true;
            go.destroyed = true;
            objects.Remove(go);
            foreach (var child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
        }

        static List<GameObject> Roots(SceneData scene)
            => objects.FindAll(o => o.owner == scene && (object)o.transform.parentT == null);

        internal static IEnumerable<GameObject> SceneRoots()
            => objects.FindAll(o => (o.owner == activeScene || o.owner == dontDestroy) && (object)o.transform.parentT == null);

        internal static void LoadScene(string name)
        {
            // Outside a frame the scene loads at once, inside this call, whereas Unity's
            // SceneManager.LoadScene finishes loading in the next frame.
            if (inFrame || loadingScene)
                pendingScene = name;
            else
                Enter(() => LoadPending(name));
        }

        static void LoadPending(string name)
        {
            pendingScene = name;
            while (pendingScene != null)
            {
                var next = pendingScene;
                pendingScene = null;
                DoLoad(next);
            }
        }

        static void DoLoad(string name)
        {
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            loadingScene = true;
            try
            {
                foreach (var root in Roots(activeScene))
                    DestroyNow(root);
                pendingDestroy.RemoveAll(o => o.destroyed);
                var scene = new SceneData(name) { loading = true };
                activeScene = scene;
                Guard(build);
                scene.loading = false;
                foreach (var root in Roots(scene))
                    if (Messaging(root))
                        Activate(root);
            }
            finally
            {
                loadingScene = false;
                live.RemoveAll(c => c.destroyed);
            }
        }

        internal static void NextFrame(Action action)
        {
            lock (context)
                nextFrame.Add(action);
        }

        internal static void Step() => Enter(() =>
        {
            inFrame = true;
            try { Frame(); }
            finally { inFrame = false; }
            if (pendingScene != null)
                LoadPending(pendingScene);
        });

        /// <summary>
        /// Unlike Unity's player loop, a frame here has no FixedUpdate, physics or rendering step,
        /// and OnGUI is sent once per frame instead of once per GUI event.
        /// </summary>
        static void Frame()
        {
            double now = Time.clock.Elapsed.TotalSeconds;
            float dt = lastFrame < 0 ? 0.02f : (float)(now - lastFrame);
            lastFrame = now;
            // The cap is fixed at a third of a second, which in Unity is only the default of
            // Time.maximumDeltaTime.
            Time.deltaTime = Math.Min(dt, 1f / 3f);
            Time.time += Time.deltaTime;
            Time.frameCount++;
            if (FrameStarting != null)
                Guard(FrameStarting);

            List<Action> actions;
            lock (context)
            {
                actions = nextFrame;
                nextFrame = new List<Action>();
            }
            actions.ForEach(Guard);

            for (int i = 0; i < live.Count; i++)
            {
                var c = live[i];
                if (!c.started && c.awakeFrame < Time.frameCount && Runnable(c))
                {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            SendAll("Update");
            context.Drain();
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.Ready)
                    co.Advance();
            SendAll("LateUpdate");
            if (GuiStarting != null)
                Guard(GuiStarting);
            SendAll("OnGUI");
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.AtEndOfFrame)
                    co.Advance();
            for (int i = 0; i < pendingDestroy.Count; i++)
                DestroyNow(pendingDestroy[i]);
            pendingDestroy.Clear();
            live.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Runnable(Component c) => !c.destroyed && c.EnabledSelf && Messaging(c.gameObject);

        static void SendAll(string message)
        {
            int n = live.Count;
            for (int i = 0; i < n; i++)
            {
                var c = live[i];
                if (c.started && Runnable(c))
                    Send(c, message);
            }
        }

        internal static int Run(Func<bool> keepGoing, double seconds)
        {
            Enter(() =>
            {
                double start = Time.clock.Elapsed.TotalSeconds;
                while (Application.exitCode == null && (keepGoing == null || keepGoing()) && Time.clock.Elapsed.TotalSeconds - start < seconds)
                {
                    double frameStart = Time.clock.Elapsed.TotalSeconds;
                    Step();
                    // With targetFrameRate at -1 the loop is paced at 60 frames per second, where
                    // Unity uses the platform's default.
                    int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                    double wait = frameStart + 1.0 / fps - Time.clock.Elapsed.TotalSeconds;
                    if (wait > 0)
                        Thread.Sleep(TimeSpan.FromSeconds(wait));
                }
                if (Application.exitCode != null && !quitSent)
                {
                    quitSent = true;
                    foreach (var c in live.ToArray())
                        if (!c.destroyed)
                            Send(c, "OnApplicationQuit");
                }
            });
            return Application.exitCode ?? 0;
        }

        internal static void Reset()
        {
            Enter(() =>
            {
                foreach (var go in objects.ToArray())
                    if ((object)go.transform.parentT == null)
                        DestroyNow(go);
            });
            objects.Clear();
            live.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            scenes.Clear();
            context.Clear();
            lock (context)
                nextFrame.Clear();
            pendingScene = null;
            quitSent = false;
            buildingTemplates = 0;
            activeScene = new SceneData("Untitled");
            dontDestroy = new SceneData("DontDestroyOnLoad");
            lastFrame = -1;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Application.exitCode = null;
            Application.targetFrameRate = -1;
            if (Resetting != null)
                Guard(Resetting);
        }
    }
}
