// Stand-in for Unity's player loop: the scene registry a host drives frame by frame, calling the script messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit) by reflection, running
// coroutines, delayed destroys and the main-thread SynchronizationContext. A throwing message is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The live GameObjects, in creation order (roots and children).</summary>
        public static IReadOnlyList<GameObject> GameObjects => objects.Where(o => !o.m_Destroyed).ToList();

        /// <summary>Set by Application.Quit(); the host then calls Quit() and stops ticking.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised each frame after the scripts' Update (engine parts such as UI panels run their schedulers here).</summary>
        public static event Action<float> Updating;

        /// <summary>Installs the main-thread SynchronizationContext on the calling thread (call before any script runs) and clears QuitRequested.</summary>
        public static void Init()
        {
            UnitySynchronizationContext.Install();
            QuitRequested = false;
        }

        /// <summary>One frame: Start, Update, Updating handlers, coroutines, posted tasks, LateUpdate, destroys, OnGUI, end-of-frame coroutines.</summary>
        public static void Tick(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.m_Started && Runs(b))
                {
                    b.m_Started = true;
                    object r = Send(b, "Start");
                    if (r is IEnumerator routine && Runs(b))
                    {
                        b.StartCoroutine(routine);
                    }
                }
            }
            // Unlike Unity's player loop, this stub runs no FixedUpdate step before Update. Tick
            // sends only the messages named in this method.
            SendAll("Update");
            foreach (Action<float> handler in Updating?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            RunCoroutines(false);
            UnitySynchronizationContext.ExecuteTasks();
            SendAll("LateUpdate");
            DestroyPending();
            SendAll("OnGUI");
            RunCoroutines(true);
        }

        /// <summary>Quits: OnApplicationQuit, Application.quitting, OnDisable for every script, then OnDestroy; PlayerPrefs are saved.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            foreach (MonoBehaviour b in Behaviours())
            {
                Send(b, "OnApplicationQuit");
            }
            Application.RaiseQuitting();
            // every script is disabled before any is destroyed, so OnDisable still finds the others
            foreach (MonoBehaviour b in Behaviours())
            {
                b.m_OnEnableCalled = false;
                Send(b, "OnDisable");
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            PlayerPrefs.Save();
        }

        private static bool Runs(Behaviour b) => !b.m_Destroyed && b.m_OnEnableCalled;

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    list.AddRange(go.m_Components.OfType<MonoBehaviour>().Where(b => b.m_OnEnableCalled));
                }
            }
            return list;
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.m_Started && Runs(b))
                {
                    Send(b, message);
                }
            }
        }

        /// <summary>Calls a parameterless message (any visibility) if the script declares it; exceptions are logged.</summary>
        internal static object Send(Component c, string message)
        {
            if (!(c is MonoBehaviour))
            {
                return null;
            }
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = m;
            }
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
            catch (Exception e)
            {
                Debug.LogException(e, c);
            }
            return null;
        }

        // ---- activation ----

        internal static void SyncTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                SyncComponent(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                SyncTree(child.gameObject);
            }
        }

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.</summary>
        internal static void SyncComponent(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null)
            {
                return;
            }
            if (!c.m_GameObject.activeInHierarchy)
            {
                if (c.m_OnEnableCalled)
                {
                    c.m_OnEnableCalled = false;
                    Send(c, "OnDisable");
                }
                (c as MonoBehaviour)?.StopAllCoroutines();
                return;
            }
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            bool want = !c.m_Destroyed && c.m_GameObject.activeInHierarchy && (!(c is Behaviour b) || b.m_Enabled);
            if (want && !c.m_OnEnableCalled)
            {
                c.m_OnEnableCalled = true;
                Send(c, "OnEnable");
            }
            else if (!want && c.m_OnEnableCalled)
            {
                c.m_OnEnableCalled = false;
                Send(c, "OnDisable");
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        private static void DestroyPending()
        {
            foreach (var entry in pendingDestroy.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    pendingDestroy.Remove(entry);
                    DestroyNow(entry.obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.transform.SetParentInternal(null);
                go.m_Destroyed = true;
                go.transform.m_Destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Transform || c.m_Destroyed)
            {
                return;
            }
            if (c.m_OnEnableCalled)
            {
                c.m_OnEnableCalled = false;
                Send(c, "OnDisable");
            }
            (c as MonoBehaviour)?.StopAllCoroutines();
            if (c.m_Awoken)
            {
                Send(c, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            (owner.m_Coroutines = owner.m_Coroutines ?? new List<Coroutine>()).Add(co);
            Step(co);
            if (!co.m_Done)
            {
                coroutines.Add(co);
            }
            return co;
        }

        /// <summary>Runs a coroutine until its next yield; nested IEnumerators run inline.</summary>
        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Waiting = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    co.m_WaitUntil = Time.time + w.m_Seconds;
                }
                return;
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Owner.m_Coroutines?.Remove(co);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Done || co.m_Owner.m_Destroyed)
                {
                    coroutines.Remove(co);
                    continue;
                }
                object w = co.m_Waiting;
                bool ready;
                if (w is WaitForEndOfFrame)
                {
                    ready = endOfFrame;
                }
                else if (endOfFrame || co.m_YieldFrame >= Time.frameCount)
                {
                    ready = false;
                }
                else if (w is WaitForSeconds)
                {
                    ready = Time.time >= co.m_WaitUntil;
                }
                else if (w is Coroutine other)
                {
                    ready = other.m_Done;
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    Step(co);
                    if (co.m_Done)
                    {
                        coroutines.Remove(co);
                    }
                }
            }
        }
    }
}
