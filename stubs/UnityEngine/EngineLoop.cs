// The engine stand-in's own frame driver (not a Unity type): the host and the tests run frames with it.
// Tick() runs one frame as Unity does: time, the player loop phases (FixedUpdate steps, Update, coroutines, Invoke,
// LateUpdate, end of frame; UniTask's runners sit in the same loop), then the destroy queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.LowLevel;
using PL = UnityEngine.PlayerLoop;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static bool s_Booted, s_AfterSceneLoadDone;
        static double s_LastTick = -1;
        static readonly List<(Object obj, float at)> s_DestroyQueue = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static List<MethodInfo> s_AfterSceneLoad = new List<MethodInfo>();

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
        }

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested => Application.s_QuitRequested;

        internal static void Boot()
        {
            if (s_Booted) return;
            s_Booted = true;
            UnitySynchronizationContext.Instance.m_MainThread = Thread.CurrentThread.ManagedThreadId;
            // On the process's own main thread (the host), `await` continues on the frame loop from the first object
            // on, as in Unity; a test runner's worker threads are left as they are.
            if (Thread.CurrentThread.ManagedThreadId == 1 && SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            SceneManagement.SceneManager.EnsureFirstScene();
            var methods = RuntimeInitializeMethods();
            foreach (var load in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                         RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                foreach (var m in methods.Where(x => x.Item2 == load)) Invoke(m.Item1);
            s_AfterSceneLoad = methods.Where(x => x.Item2 == RuntimeInitializeLoadType.AfterSceneLoad).Select(x => x.Item1).ToList();
        }

        static void Invoke(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> s_InitMethods;
        static int s_InitAssemblyCount;

        static List<(MethodInfo, RuntimeInitializeLoadType)> RuntimeInitializeMethods()
        {
            int count = AppDomain.CurrentDomain.GetAssemblies().Length;
            if (s_InitMethods == null || count != s_InitAssemblyCount)
            {
                s_InitMethods = ScanRuntimeInitializeMethods();
                s_InitAssemblyCount = AppDomain.CurrentDomain.GetAssemblies().Length;
            }
            return s_InitMethods;
        }

        static List<(MethodInfo, RuntimeInitializeLoadType)> ScanRuntimeInitializeMethods()
        {
            var stubs = typeof(EngineLoop).Assembly;
            var seen = new Dictionary<string, Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                var n = a.GetName().Name;
                if (seen.ContainsKey(n) || a.IsDynamic || Skip(n)) continue;
                seen[n] = a;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (seen.ContainsKey(r.Name) || Skip(r.Name)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch { }
                }
            }
            var found = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var a in seen.Values)
            {
                if (a != stubs && !a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.ContainsGenericParameters || m.GetParameters().Length != 0) continue;
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null) found.Add((m, attr.loadType));
                    }
            }
            return found;
        }

        static bool Skip(string name) => name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit")
            || name == "mscorlib" || name == "netstandard" || name.StartsWith("Newtonsoft") || name.StartsWith("testhost");

        internal static PlayerLoopSystem DefaultPlayerLoop()
        {
            PlayerLoopSystem S(Type t, PlayerLoopSystem.UpdateFunction f = null) => new PlayerLoopSystem { type = t, updateDelegate = f, subSystemList = Array.Empty<PlayerLoopSystem>() };
            PlayerLoopSystem Phase(Type t, params PlayerLoopSystem[] subs) => new PlayerLoopSystem { type = t, subSystemList = subs };
            return new PlayerLoopSystem
            {
                subSystemList = new[]
                {
                    Phase(typeof(PL.TimeUpdate), S(typeof(PL.TimeUpdate.WaitForLastPresentationAndUpdateTime))),
                    Phase(typeof(PL.Initialization), S(typeof(PL.Initialization.PlayerUpdateTime)), S(typeof(PL.Initialization.SynchronizeState))),
                    Phase(typeof(PL.EarlyUpdate), S(typeof(PL.EarlyUpdate.UpdatePreloading), AsyncOperation.PollAll), S(typeof(PL.EarlyUpdate.ScriptRunDelayedStartupFrame))),
                    Phase(typeof(PL.FixedUpdate), S(typeof(PL.FixedUpdate.ScriptRunBehaviourFixedUpdate), () => Lifecycle.Run("FixedUpdate")),
                        S(typeof(PL.FixedUpdate.ScriptRunDelayedFixedFrameRate), Coroutine.StepFixedUpdate)),
                    Phase(typeof(PL.PreUpdate), S(typeof(PL.PreUpdate.PhysicsUpdate))),
                    Phase(typeof(PL.Update), S(typeof(PL.Update.ScriptRunBehaviourUpdate), () => Lifecycle.Run("Update")),
                        S(typeof(PL.Update.ScriptRunDelayedDynamicFrameRate), Coroutine.StepUpdate),
                        S(typeof(PL.Update.ScriptRunDelayedTasks), RunDelayedTasks)),
                    Phase(typeof(PL.PreLateUpdate), S(typeof(PL.PreLateUpdate.ScriptRunBehaviourLateUpdate), () => Lifecycle.Run("LateUpdate"))),
                    Phase(typeof(PL.PostLateUpdate), S(typeof(PL.PostLateUpdate.PlayerSendFrameComplete), Coroutine.StepEndOfFrame),
                        S(typeof(PL.PostLateUpdate.FinishFrameRendering), RunDestroyQueue)),
                }
            };
        }

        /// <summary>Objects made inside the returned scope get Awake/OnEnable when it is disposed, ordered by
        /// [DefaultExecutionOrder] as Unity orders the objects of a scene being loaded.</summary>
        public static IDisposable Batch()
        {
            Boot();
            return Lifecycle.Batch();
        }

        /// <summary>One frame with the real time passed since the last frame (at most Time.maximumDeltaTime).</summary>
        public static void Tick()
        {
            double now = Time.realtimeSinceStartupAsDouble;
            float dt = s_LastTick < 0 ? 1f / 60f : (float)Math.Min(now - s_LastTick, Time.maximumDeltaTime);
            Tick(dt);
        }

        /// <summary>One frame that advances unscaled time by deltaTime seconds. As on Unity's main thread, the frame's
        /// code runs under the engine's SynchronizationContext: its awaits and async void methods come back on frames.</summary>
        public static void Tick(float deltaTime)
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try { Frame(deltaTime); }
            finally { SynchronizationContext.SetSynchronizationContext(context); }
        }

        static void Frame(float deltaTime)
        {
            Boot();
            UnitySynchronizationContext.Instance.m_MainThread = Thread.CurrentThread.ManagedThreadId;
            s_LastTick = Time.realtimeSinceStartupAsDouble;
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = deltaTime;
            Time.s_UnscaledTime += deltaTime;
            Time.s_DeltaTime = deltaTime * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            if (!s_AfterSceneLoadDone)
            {
                // the first scene has loaded (its objects are awake): sceneLoaded, then the AfterSceneLoad methods
                s_AfterSceneLoadDone = true;
                SceneManagement.SceneManager.RaiseFirstSceneLoaded();
                foreach (var m in s_AfterSceneLoad) Invoke(m);
            }
            var loop = LowLevel.PlayerLoop.GetCurrentPlayerLoop();
            foreach (var phase in loop.subSystemList ?? Array.Empty<PlayerLoopSystem>())
            {
                if (phase.type == typeof(PL.FixedUpdate))
                {
                    int steps = 0, maxSteps = Math.Max(1, (int)(Time.maximumDeltaTime / Time.fixedDeltaTime));
                    while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-5f && steps++ < maxSteps)
                    {
                        Time.s_FixedTime += Time.fixedDeltaTime;
                        Time.s_FixedUnscaledTime += Time.fixedDeltaTime;
                        Time.s_InFixedStep = true;
                        try { RunSystem(phase); }
                        finally { Time.s_InFixedStep = false; }
                    }
                    if (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time) Time.s_FixedTime = Time.s_Time;
                }
                else RunSystem(phase);
            }
        }

        static void RunSystem(PlayerLoopSystem system)
        {
            if (system.updateDelegate != null)
            {
                try { system.updateDelegate(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (system.subSystemList != null)
                foreach (var s in system.subSystemList) RunSystem(s);
        }

        /// <summary>Runs frames in real time until Application.Quit (or until `seconds` have passed when it is
        /// positive). Returns the exit code given to Application.Quit.</summary>
        public static int Run(float seconds = 0f)
        {
            Boot();
            // As in Unity, `await` on the main thread continues on the main thread (the frame loop).
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            UnitySynchronizationContext.Instance.m_MainThread = Thread.CurrentThread.ManagedThreadId;
            var clock = Stopwatch.StartNew();
            while (!Application.s_QuitRequested && (seconds <= 0f || clock.Elapsed.TotalSeconds < seconds))
            {
                var frameStart = clock.Elapsed.TotalSeconds;
                Tick();
                double frame = Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 60.0;
                var left = frame - (clock.Elapsed.TotalSeconds - frameStart);
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
            Shutdown();
            return Application.s_ExitCode;
        }

        /// <summary>What Unity does on quitting: OnApplicationQuit, Application.quitting, then the objects are destroyed.</summary>
        public static void Shutdown()
        {
            Lifecycle.Broadcast("OnApplicationQuit", null);
            try { Application.RaiseQuitting(); } catch (Exception e) { Debug.LogException(e); }
            foreach (var go in GameObject.s_All.Where(g => g.transform.m_Parent == null).ToArray()) Lifecycle.DestroyNow(go);
            PlayerPrefs.Save();
        }

        /// <summary>For tests: unloads every scene object as a scene unload does (OnDisable, OnDestroy, so static
        /// subscriptions are left), then drops the time, the queues and the scenes.
        /// The next frame or new GameObject boots again ([RuntimeInitializeOnLoadMethod] methods run again).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_All.Where(g => !g.m_Destroyed && g.transform.m_Parent == null).ToArray()) Lifecycle.DestroyNow(go);
            foreach (var go in GameObject.s_All.ToArray())
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
            }
            GameObject.s_All.Clear();
            Lifecycle.Reset();
            Coroutine.s_Running.Clear();
            AsyncOperation.s_Pending.Clear();
            s_DestroyQueue.Clear();
            s_Invokes.Clear();
            UnitySynchronizationContext.Instance.Clear();
            ScriptableObject.s_Live.Clear();
            Time.Reset();
            // Each run starts in a scene with the default sky, whatever sky the last one set.
            RenderSettings.skybox = new Material((Shader)null) { name = "Default-Skybox" };
            Application.Reset();
            SceneManagement.SceneManager.Reset();
            s_Booted = false;
            s_AfterSceneLoadDone = false;
            s_LastTick = -1;
        }

        /// <summary>For the host: activates objects built inactive as one scene load, so Awake and OnEnable follow
        /// [DefaultExecutionOrder] across all of them.</summary>
        public static void ActivateTogether(IEnumerable<GameObject> objects)
        {
            Boot();
            using (Lifecycle.Batch())
                foreach (var go in objects) go.SetActive(true);
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            s_DestroyQueue.Add((obj, Time.s_Time + Math.Max(0f, t)));
        }

        static void RunDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = s_DestroyQueue.Where(d => d.at <= Time.s_Time + 1e-6f).ToList();
            foreach (var d in due) s_DestroyQueue.Remove(d);
            foreach (var d in due) Lifecycle.DestroyNow(d.obj);
        }

        static void RunDelayedTasks()
        {
            foreach (var inv in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(inv) || inv.due > Time.s_Time + 1e-6f) continue;
                if (inv.owner == null) { s_Invokes.Remove(inv); continue; }
                if (inv.rate > 0f) inv.due += inv.rate; else s_Invokes.Remove(inv);
                var m = MonoBehaviour.FindMethod(inv.owner.GetType(), inv.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {inv.owner.GetType().Name}.{inv.method} couldn't be called."); continue; }
                try { m.Invoke(inv.owner, m.GetParameters().Length == 0 ? null : new object[] { null }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, inv.owner); }
            }
            UnitySynchronizationContext.Instance.Run();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
            => s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.s_Time + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => s_Invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => s_Invokes.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
    }
}
