// Stand-in for Unity's player loop: frames, Start/Update/FixedUpdate, coroutines, Invoke, Destroy and level loads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Engine
    {
        class Pending { public MonoBehaviour target; public string method; public float at; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<Pending> invokes = new List<Pending>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static int busy;
        static int pendingLevel = -1;
        static float fixedTime;
        static double lastReal;

        /// <summary>True: frames advance a fixed step without sleeping (tests). False: real time (host).</summary>
        public static bool Fast = true;
        public static float FastStep = 0.05f;
        /// <summary>Set by the host: builds scene n when Application.LoadLevel(n) asks for it.</summary>
        public static Action<int> LevelLoader;
        public static bool QuitRequested;

        // Web calls that block a pool thread each (the SDK's WebClients) must not wait on a pool that grows slowly.
        static Engine() { ThreadPool.SetMinThreads(32, 32); }

        public static void Post(Action action) { posted.Enqueue(action); }

        /// <summary>Runs work off the main thread and hands its result to the main thread; fast frames wait for it.</summary>
        public static void Background(Action work, Action then = null)
        {
            Interlocked.Increment(ref busy);
            Task.Run(() =>
            {
                try { work(); }
                catch (Exception e) { Report(e); }
                finally
                {
                    if (then != null) Post(then);
                    Interlocked.Decrement(ref busy);
                }
            });
        }

        public static void Reset()
        {
            foreach (var go in objects.ToArray()) Kill(go);
            objects.Clear();
            invokes.Clear();
            doomed.Clear();
            while (posted.TryDequeue(out _)) { }
            pendingLevel = -1;
            QuitRequested = false;
        }

        /// <summary>Makes go a prefab asset: it never runs, survives level loads, and its clones are live objects.</summary>
        public static void MakeAsset(GameObject go) { go.asset = go.persistent = true; }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Report(Exception e) { Debug.LogError(e.ToString()); }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !QuitRequested) Frame();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!done())
            {
                if (Time.time >= end || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        public static void Frame()
        {
            float dt;
            if (Fast)
            {
                var wait = Stopwatch.StartNew();
                while (busy > 0 && posted.IsEmpty && wait.ElapsedMilliseconds < 10000) Thread.Sleep(1);
                dt = FastStep;
            }
            else
            {
                double now = clock.Elapsed.TotalSeconds;
                if (now - lastReal < 1 / 60.0) Thread.Sleep(TimeSpan.FromSeconds(1 / 60.0 - (now - lastReal)));
                now = clock.Elapsed.TotalSeconds;
                // Each frame's delta is capped at 0.25 s, for example a 0.6 s stall still advances
                // time by only 0.25 s; Unity's default Time.maximumDeltaTime caps it at about
                // 0.333 s instead.
                dt = (float)Math.Min(0.25, now - lastReal);
                lastReal = now;
            }
            Time.Advance(dt);

            while (posted.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Report(e); }
            }

            fixedTime += dt;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                // Only scripts already started get FixedUpdate, and Start runs after these fixed
                // steps, so a new script's first FixedUpdate comes a frame after its Start; Unity
                // calls Start before that frame's fixed steps.
                foreach (var mb in Live()) if (mb.started) mb.Call("FixedUpdate");
            }

            foreach (var mb in Live())
                if (!mb.started && Live(mb)) { mb.started = true; mb.Call("Start"); }
            // Update is the last per-script call of the frame; LateUpdate is never sent, though
            // Unity sends it to every live script after all Update calls.
            foreach (var mb in Live())
                if (mb.started && Live(mb)) mb.Call("Update");

            foreach (var p in invokes.ToArray())
                if (p.at <= Time.time && invokes.Remove(p) && !p.target.destroyed) p.target.Call(p.method);

            foreach (var mb in Behaviours())
                foreach (var co in mb.coroutines.ToArray())
                    if (!co.done && co.Ready()) co.Step();

            EndOfFrame();
        }

        static void EndOfFrame()
        {
            Input.EndFrame();
            while (doomed.Count > 0)
            {
                var batch = doomed.ToArray();
                doomed.Clear();
                foreach (var o in batch) Kill(o);
            }
            if (pendingLevel >= 0)
            {
                int level = pendingLevel;
                pendingLevel = -1;
                foreach (var go in objects.ToArray())
                    if (go.transform.parent == null && !go.persistent) Kill(go);
                LevelLoader?.Invoke(level);
            }
        }

        internal static void LoadLevel(int level) { pendingLevel = level; }

        static bool Live(MonoBehaviour mb) { return !mb.destroyed && mb.enabledField && mb.gameObject.activeInHierarchy; }

        /// <summary>Every object alive now, for the host.</summary>
        public static GameObject[] Objects { get { return objects.ToArray(); } }

        /// <summary>Every script alive now, for the host.</summary>
        public static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
            return list;
        }

        static List<MonoBehaviour> Live()
        {
            var list = Behaviours();
            list.RemoveAll(mb => !Live(mb));
            return list;
        }

        /// <summary>Sends OnApplicationPause/OnApplicationFocus/OnApplicationQuit to every live script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours()) if (mb.gameObject.activeInHierarchy) mb.Call(message, args);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new Pending { target = target, method = method, at = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method) { invokes.RemoveAll(p => p.target == target && p.method == method); }

        internal static void ScheduleDestroy(Object o) { if (!doomed.Contains(o)) doomed.Add(o); }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) Kill(c);
                go.destroyed = go.transform.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                // destroy a Transform and logs an error telling the caller to destroy the
                // GameObject instead.
                if (c is Transform) { Kill(c.gameObject); return; }
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.enabledField && mb.gameObject.activeInHierarchy) mb.Call("OnDisable");
                    if (mb.awoken) mb.Call("OnDestroy");
                    foreach (var co in mb.coroutines.ToArray()) co.Stop();
                    invokes.RemoveAll(p => p.target == mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; mb.Call("Awake"); }
            if (mb.enabledField && !mb.destroyed && mb.gameObject.activeInHierarchy) mb.Call("OnEnable");
        }

        /// <summary>Called when go's activeInHierarchy changed: Awake/OnEnable or OnDisable down the tree.</summary>
        internal static void Activation(GameObject go, bool nowActive)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (nowActive) Wake(mb);
                else
                {
                    foreach (var co in mb.coroutines.ToArray()) co.Stop();
                    if (mb.awoken && mb.enabledField) mb.Call("OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activation(child.gameObject, nowActive);
        }
    }
}
