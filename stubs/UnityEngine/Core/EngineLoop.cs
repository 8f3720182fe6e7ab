// Host API, not Unity's: the player loop a start program or test drives, standing in for the Unity
// player. BuildScene(build) runs a scene's set-up with Awake/OnEnable held back, then wakes all of it
// (every Awake/OnEnable before any Start); Step() runs one frame; Run(n) runs n frames; Reset() clears
// everything between tests; Shutdown() raises Application.quitting. Application.Quit() sets QuitRequested.
// PrefabRoot is an inactive holder kept across scene loads: templates built under it stay asleep, and
// Instantiate gives active copies (Unity's prefab assets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float FrameStep = 0.02f;
        public static bool QuitRequested;

        enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy }

        sealed class Timer
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
        }

        static readonly string[] s_MsgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> s_MsgMethods = new Dictionary<Type, MethodInfo[]>();
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_Pending = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<Timer> s_Timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();
        static int s_Defer;
        static Transform s_PrefabRoot;
        internal static bool InEndOfFrame, InFrame;

        public static Transform PrefabRoot
        {
            get
            {
                if (!Object.Alive(s_PrefabRoot))
                {
                    var go = new GameObject("Prefabs");
                    go.SetActive(false);
                    Object.DontDestroyOnLoad(go);
                    s_PrefabRoot = go.transform;
                }
                return s_PrefabRoot;
            }
        }

        public static void BuildScene(Action build)
        {
            BeginDefer();
            try
            {
                build();
            }
            finally
            {
                EndDefer();
            }
        }

        public static void Step()
        {
            InFrame = true;
            Time.BeginFrame(FrameStep);
            Input.BeginFrame();
            SceneManagement.SceneManager.ProcessPending();
            RunStarts();
            while (Time.NextFixedStep())
            {
                RunStarts();
                Broadcast(Msg.FixedUpdate);
                ResumeCoroutines(Coroutine.Phase.Fixed);
                Time.EndFixedStep();
            }
            RunTimers();
            RunStarts();
            Broadcast(Msg.Update);
            ResumeCoroutines(Coroutine.Phase.Update);
            Broadcast(Msg.LateUpdate);
            ProcessDestroyQueue();
            InEndOfFrame = true;
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            InEndOfFrame = false;
            ProcessDestroyQueue();
            Input.EndFrame();
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            InFrame = false;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void Shutdown() => Application.RaiseQuitting();

        // Raised before Reset tears the objects down (a host waits here for its worker threads).
        public static event Action Resetting;

        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Pending.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_Timers.Clear();
            s_DestroyQueue.Clear();
            s_Defer = 0;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            SceneManagement.SceneManager.Reset();
        }

        internal static void BeginDefer() => s_Defer++;

        internal static void EndDefer()
        {
            if (--s_Defer > 0)
            {
                return;
            }
            while (s_Defer == 0 && s_Pending.Count > 0)
            {
                MonoBehaviour[] batch = s_Pending.ToArray();
                s_Pending.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    WakeNow(mb);
                }
            }
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static void RegisterBehaviour(MonoBehaviour mb) => s_Behaviours.Add(mb);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                if (!s_Objects[i].m_Destroyed)
                {
                    yield return s_Objects[i];
                }
            }
        }

        /// <summary>
        /// Template objects under PrefabRoot are ordinary scene objects here, so with
        /// includeInactive they are returned too, whereas Unity's prefab assets are not part of any
        /// scene and are not found this way.
        /// </summary>
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (s_Defer > 0)
                {
                    s_Pending.Add(mb);
                }
                else
                {
                    WakeNow(mb);
                }
            }
        }

        static void WakeNow(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, Msg.Awake);
            }
            if (mb.enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                if (!mb.m_Started)
                {
                    s_StartQueue.Add(mb);
                }
                Call(mb, Msg.OnEnable);
            }
        }

        static void Sleep(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines)
            {
                StopCoroutines(mb, null, true);
            }
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, Msg.OnDisable);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (active)
                    {
                        Wake(mb);
                    }
                    else
                    {
                        Sleep(mb, true);
                    }
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_Active)
                {
                    ActiveChanged(child.gameObject, active);
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy && !mb.m_Destroyed)
            {
                if (mb.enabled)
                {
                    Wake(mb);
                }
                else
                {
                    Sleep(mb, false);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int maxParameters = 1)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxParameters && !m.IsAbstract)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any message method that returns a value is started as a coroutine each time the message
        /// is sent, whereas Unity allows this for Start but reports an error when Update,
        /// LateUpdate or FixedUpdate is a coroutine.
        /// </summary>
        static Action[] Messages(MonoBehaviour mb)
        {
            Type type = mb.GetType();
            if (!s_MsgMethods.TryGetValue(type, out MethodInfo[] methods))
            {
                s_MsgMethods[type] = methods = Array.ConvertAll(s_MsgNames, n => FindMethod(type, n, 0));
            }
            return Array.ConvertAll(methods, m => m == null ? null
                : m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), mb)
                : () => mb.StartCoroutine((IEnumerator)m.Invoke(mb, null)));
        }

        static void Call(MonoBehaviour mb, Msg msg)
        {
            Action a = (mb.m_Messages ??= Messages(mb))[(int)msg];
            if (a != null)
            {
                Guard(a, mb);
            }
        }

        internal static void Guard(Action a, Object context)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, context);
            }
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (!mb.m_Started && mb.m_OnEnableCalled && !mb.m_Destroyed)
                    {
                        mb.m_Started = true;
                        Call(mb, Msg.Start);
                    }
                }
            }
        }

        /// <summary>
        /// Behaviours get each message in the order they were registered through Attach; this stub
        /// applies no script execution order, whereas Unity follows the project's execution order
        /// settings and otherwise gives no fixed order.
        /// </summary>
        static void Broadcast(Msg msg)
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour mb = s_Behaviours[i];
                if (mb.m_Started && mb.m_OnEnableCalled && !mb.m_Destroyed)
                {
                    Call(mb, msg);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, method);
            s_Coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, object key, bool all)
        {
            foreach (Coroutine co in s_Coroutines)
            {
                if (co.m_Owner == (object)owner && (all || co == key || co.m_Routine == key || (key is string s && co.m_Method == s)))
                {
                    co.m_Done = true;
                }
            }
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            int n = s_Coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = s_Coroutines[i];
                if (co.m_Done)
                {
                    continue;
                }
                MonoBehaviour owner = co.m_Owner;
                if (owner.m_Destroyed || (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy))
                {
                    co.m_Done = true;
                }
                else if (co.IsReady(phase))
                {
                    co.Advance();
                }
            }
        }

        internal static void ResumeWaitersOn(Coroutine finished)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (!co.m_Done && co.m_WaitOn == finished)
                {
                    co.Advance();
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
            => s_Timers.Add(new Timer { Owner = owner, Method = method, Due = Time.s_Time + time });

        static void RunTimers()
        {
            foreach (Timer t in s_Timers.ToArray())
            {
                if (t.Due > Time.s_Time)
                {
                    continue;
                }
                s_Timers.Remove(t);
                if (t.Owner.m_Destroyed)
                {
                    continue;
                }
                MethodInfo m = FindMethod(t.Owner.GetType(), t.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + t.Owner.GetType().Name + "." + t.Method + " couldn't be called.");
                    continue;
                }
                Guard(() => m.Invoke(t.Owner, null), t.Owner);
            }
        }

        internal static void QueueDestroy(Object obj, float delay) => s_DestroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + delay));

        static void ProcessDestroyQueue()
        {
            foreach (KeyValuePair<Object, double> item in s_DestroyQueue.ToArray())
            {
                if (item.Value <= Time.s_Time)
                {
                    s_DestroyQueue.Remove(item);
                    if (Object.Alive(item.Key))
                    {
                        DestroyNow(item.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        ActiveChanged(go, false);
                    }
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb)
                    {
                        Sleep(mb, true);
                        if (mb.m_Awoken)
                        {
                            Call(mb, Msg.OnDestroy);
                        }
                    }
                    c.gameObject?.m_Components.Remove(c);
                    c.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null, true);
                    if (mb.m_Awoken)
                    {
                        Call(mb, Msg.OnDestroy);
                    }
                }
                c.m_Destroyed = true;
            }
            go.m_Destroyed = true;
        }
    }
}
