// Stand-in for the engine's player loop: frames (Start, Update, coroutines, main-thread continuations, LateUpdate, Destroy), Time and yield instructions.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine loop (the one type that is not the engine's). The thread that calls Install or
    /// RunFrame is the main thread: it gets a SynchronizationContext whose posts run during the next frame.
    /// </summary>
    public static class PlayerLoop
    {
        private static readonly MainThreadContext s_Context = new MainThreadContext();
        internal static bool s_Quitting;

        /// <summary>Makes the calling thread the main thread and sets Application.isPlaying.</summary>
        public static void Install()
        {
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
            if (!s_Quitting) Application.isPlaying = true;
        }

        /// <summary>One frame: Start, Update, coroutines, posted continuations, LateUpdate, the cameras' render step, then the pending Destroy calls.</summary>
        public static void RunFrame()
        {
            Install();
            if (s_Quitting) return;
            Time.BeginFrame();
            Input.BeginFrame();
            var behaviours = Lifecycle.Behaviours();
            foreach (var b in behaviours)
            {
                if (b.m_Started || !Runnable(b)) continue;
                b.m_Started = true;
                if (Lifecycle.Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            // No FixedUpdate is dispatched anywhere in this loop, unlike the engine, which calls
            // FixedUpdate on its fixed timestep ahead of Update.
            Dispatch(behaviours, "Update");
            CoroutineRunner.Tick();
            s_Context.Execute();
            Dispatch(behaviours, "LateUpdate");
            Camera.Render();
            // Pending destroys run after the render step here. The engine finishes destruction
            // after the Update loop and before rendering, so Camera.Render in this stub still sees
            // objects destroyed this frame as alive.
            Lifecycle.ProcessDestroyQueue();
        }

        private static bool Runnable(MonoBehaviour b) => !b.m_Destroyed && b.isActiveAndEnabled;

        private static void Dispatch(MonoBehaviour[] behaviours, string message)
        {
            foreach (var b in behaviours)
            {
                if (b.m_Started && Runnable(b)) Lifecycle.Send(b, message);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds (checked before each frame); false if maxFrames ran out. Between frames it
        /// keeps Application.targetFrameRate if set, else waits up to 1 ms (less when another thread posts work).
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1_000_000)
        {
            for (int i = 0; i < maxFrames && !s_Quitting; i++)
            {
                if (condition()) return true;
                if (i > 0)
                {
                    double wait = Application.targetFrameRate > 0
                        ? 1.0 / Application.targetFrameRate - (Time.realtimeSinceStartupAsDouble - Time.s_FrameStart)
                        : 0.001;
                    s_Context.Signal.Reset();
                    if (wait > 0) s_Context.Signal.WaitOne(TimeSpan.FromSeconds(wait));
                }
                RunFrame();
            }
            return condition();
        }

        /// <summary>The end of play: raises quitting, destroys every scene object at once (with OnDisable/OnDestroy), drops coroutines, queued work and input; isPlaying turns false.</summary>
        public static void Reset()
        {
            Application.Quit();
            Lifecycle.DestroyAll();
            CoroutineRunner.Clear();
            s_Context.Clear();
            Input.ResetState();
            s_Quitting = false;
            Application.isPlaying = false;
        }
    }

    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal readonly ManualResetEvent Signal = new ManualResetEvent(false);

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue((d, state));
            Signal.Set();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this call (errors are logged); posts made meanwhile wait for the next frame.</summary>
        internal void Execute()
        {
            for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var item); n--)
            {
                Lifecycle.Guard(() => item.callback(item.state));
            }
        }

        internal void Clear() => m_Queue.Clear();
    }

    /// <summary>Scene registry, message dispatch by name, activation and destruction.</summary>
    internal static class Lifecycle
    {
        private static readonly object s_Lock = new object();
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_Methods = new ConcurrentDictionary<(Type, string), MethodInfo>();
        private static bool s_Dirty;

        internal static void Register(GameObject go)
        {
            lock (s_Lock)
            {
                s_GameObjects.Add(go);
                foreach (var c in go.m_Components)
                {
                    if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
                }
            }
            foreach (var child in go.transform.m_Children) Register(child.gameObject);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c is not MonoBehaviour mb) return;
            lock (s_Lock) s_Behaviours.Add(mb);
        }

        internal static GameObject[] Roots()
        {
            lock (s_Lock) return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(s_GameObjects.FindAll(go => go && go.transform.parent == null)));
        }

        internal static MonoBehaviour[] Behaviours()
        {
            lock (s_Lock) return s_Behaviours.ToArray();
        }

        private static MethodInfo Find(Type type, string message) => s_Methods.GetOrAdd((type, message), key =>
        {
            for (var t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
            {
                var m = t.GetMethod(key.Item2, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        });

        /// <summary>Calls a script's message method (private or public, found by name); exceptions are logged.</summary>
        internal static object Send(Object target, string message)
        {
            if (target is not MonoBehaviour && target is not ScriptableObject) return null;
            var method = Find(target.GetType(), message);
            object result = null;
            if (method != null) Guard(() => result = method.Invoke(target, null));
            return result;
        }

        /// <summary>Runs the action; an exception is logged (as the engine logs a failing script) and false returned.</summary>
        internal static bool Guard(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: not null } t ? t.InnerException : e);
                return false;
            }
        }

        internal static void InitScriptableObject(ScriptableObject so)
        {
            Send(so, "Awake");
            if (!so.m_Destroyed) Send(so, "OnEnable");
        }

        internal static void Awaken(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b) b.UpdateEnabledState();
        }

        /// <summary>Brings the subtree's callbacks in line with its active state (Awake/OnEnable or OnDisable, coroutines stop).</summary>
        internal static void Refresh(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed) continue;
                if (active) Awaken(c);
                else if (c is Behaviour b) b.UpdateEnabledState();
                if (!active && c is MonoBehaviour mb) CoroutineRunner.Stop(mb, null);
            }
            foreach (var child in go.transform.m_Children.ToArray()) Refresh(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!Object.IsAlive(obj)) return;
            lock (s_Lock) s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void ProcessDestroyQueue()
        {
            var due = new List<Object>();
            lock (s_Lock)
            {
                float now = Time.time;
                foreach (var (obj, time) in s_DestroyQueue)
                {
                    if (time <= now) due.Add(obj);
                }
                s_DestroyQueue.RemoveAll(e => e.time <= now);
            }
            foreach (var o in due) DestroyNow(o);
            if (!s_Dirty) return;
            lock (s_Lock)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_Dirty = false;
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                c.m_Destroying = true;
                Retire(new List<Component> { c });
                c.m_GameObject?.m_Components.Remove(c);
            }
            else
            {
                Send(obj, "OnDisable");
                Send(obj, "OnDestroy");
                obj.m_Destroyed = true;
            }
        }

        /// <summary>OnDisable for all, then coroutines stop and OnDestroy (for awoken scripts), then they are gone.</summary>
        private static void Retire(List<Component> components)
        {
            foreach (var c in components)
            {
                if (c is Behaviour b) b.UpdateEnabledState();
            }
            foreach (var c in components)
            {
                if (c is not MonoBehaviour mb) continue;
                CoroutineRunner.Stop(mb, null);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
            }
            foreach (var c in components) c.m_Destroyed = true;
            s_Dirty = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            var objects = new List<GameObject>();
            var components = new List<Component>();
            void Collect(GameObject g)
            {
                if (g.m_Destroyed) return;
                objects.Add(g);
                foreach (var c in g.m_Components)
                {
                    c.m_Destroying = true;
                    components.Add(c);
                }
                foreach (var child in g.transform.m_Children) Collect(child.gameObject);
            }
            Collect(root);
            Retire(components);
            root.transform.Detach();
            foreach (var g in objects) g.m_Destroyed = true;
        }

        internal static void DestroyAll()
        {
            GameObject[] all;
            lock (s_Lock) all = s_GameObjects.ToArray();
            foreach (var go in all)
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyGameObject(go);
            }
            lock (s_Lock)
            {
                s_GameObjects.Clear();
                s_Behaviours.Clear();
                s_DestroyQueue.Clear();
            }
        }
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> s_Active = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = owner, m_LastFrame = Time.frameCount };
            c.m_Stack.Push(routine);
            lock (s_Active) s_Active.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Stops one coroutine of the owner, or all of them when coroutine is null.</summary>
        internal static void Stop(MonoBehaviour owner, Coroutine coroutine)
        {
            lock (s_Active)
            {
                foreach (var c in s_Active)
                {
                    if (ReferenceEquals(c.m_Owner, owner) && (coroutine == null || ReferenceEquals(c, coroutine))) c.m_Done = true;
                }
                s_Active.RemoveAll(c => c.m_Done);
            }
        }

        internal static void Clear()
        {
            lock (s_Active) s_Active.Clear();
        }

        /// <summary>Resumes each coroutine (at most once a frame) whose wait is over: null = next frame, other waits once done.</summary>
        internal static void Tick()
        {
            Coroutine[] active;
            lock (s_Active) active = s_Active.ToArray();
            foreach (var c in active)
            {
                if (c.m_Done || c.m_LastFrame == Time.frameCount) continue;
                var owner = c.m_Owner;
                if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
                {
                    c.m_Done = true;
                    continue;
                }
                bool ready = c.m_Wait switch
                {
                    WaitForSecondsRealtime w => Time.realtimeSinceStartupAsDouble >= w.m_Until,
                    AsyncOperation op => op.isDone,
                    Coroutine other => other.m_Done,
                    _ => true
                };
                if (!ready) continue;
                c.m_LastFrame = Time.frameCount;
                Step(c);
            }
            lock (s_Active) s_Active.RemoveAll(c => c.m_Done);
        }

        /// <summary>Advances to the next yield; a yielded IEnumerator runs nested at once and the outer one waits for it.</summary>
        private static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                var top = c.m_Stack.Peek();
                bool moved = false;
                if (!Lifecycle.Guard(() => moved = top.MoveNext()))
                {
                    c.m_Done = true;
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) c.m_Done = true;
                    continue;
                }
                c.m_Wait = top.Current;
                if (c.m_Wait is not IEnumerator nested) return;
                c.m_Wait = null;
                c.m_Stack.Push(nested);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_Owner;
        internal volatile bool m_Done;
        internal object m_Wait;
        internal int m_LastFrame;

        internal Coroutine()
        {
        }
    }

    /// <summary>An operation the engine completes, possibly on another thread; a coroutine yielding it resumes once isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        /// <summary>
        /// Only isDone exists on this stub's AsyncOperation. The engine's class also has progress,
        /// priority, allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get => m_IsDone; protected internal set => m_IsDone = value; }
    }

    /// <summary>
    /// The engine's WaitForSecondsRealtime is a CustomYieldInstruction polled through keepWaiting.
    /// This one is a plain YieldInstruction whose deadline, m_Until, is fixed when it is
    /// constructed and checked by CoroutineRunner.Tick. Assigning waitTime afterwards therefore
    /// does not change how long a coroutine waits here.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly double m_Until;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
            m_Until = Time.realtimeSinceStartupAsDouble + time;
        }

        public float waitTime { get; set; }
    }

    public class Time
    {
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrame = -1;
        internal static double s_FrameStart;

        /// <summary>Scaled seconds of the last frame (at most 1/3 s); real elapsed time, positive from the start.</summary>
        public static float deltaTime { get; private set; } = 0.02f;
        public static float unscaledDeltaTime { get; private set; } = 0.02f;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            double dt = s_LastFrame < 0 ? 0.02 : Math.Max(now - s_LastFrame, 1e-4);
            s_LastFrame = s_FrameStart = now;
            unscaledDeltaTime = (float)dt;
            deltaTime = (float)Math.Min(dt, 1.0 / 3.0) * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }
}
