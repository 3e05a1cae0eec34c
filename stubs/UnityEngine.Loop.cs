// Stand-in for the Unity player loop: the host's frame driver (EngineHost, stand-in only), Time,
// coroutines and their yield instructions, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Condition }

        internal MonoBehaviour m_Owner;
        internal string m_Name;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_Stopped;
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal Coroutine m_WaitRoutine;
        internal Func<bool> m_WaitCondition;

        internal Coroutine() { }

        internal bool Ready(bool endOfFrame)
        {
            if (endOfFrame)
                return m_Wait == Wait.EndOfFrame;
            switch (m_Wait)
            {
                case Wait.NextFrame: return Time.frameCount > m_WaitFrame;
                case Wait.Seconds: return Time.frameCount > m_WaitFrame && Time.time + 1e-5f >= m_WaitUntil;
                case Wait.Routine: return m_WaitRoutine.m_Done || m_WaitRoutine.m_Stopped;
                case Wait.Condition: return Time.frameCount > m_WaitFrame && m_WaitCondition();
                default: return false;
            }
        }
    }

    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static string s_ActiveScene = "";
        internal static string s_PendingScene;
        internal static AsyncOperation s_PendingOperation;

        sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
        }

        public static bool InternetReachable { get; set; } = true;

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);

        internal static void RegisterScene(string name, Action build) => s_Scenes[name] = build;

        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed)
                    yield return go;
        }

        public static void Reset(string dataPath)
        {
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                    c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_ActiveScene = "";
            s_PendingScene = null;
            s_PendingOperation = null;
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            // Each reset seeds Random with the same value, so runs repeat; Unity seeds it
            // differently at each launch.
            Random.InitState(12345);
            Input.ResetAll();
            Application.persistentDataPath = dataPath;
            Application.LastOpenedURL = null;
            GUIUtility.systemCopyBuffer = "";
            PlayerPrefs.Load();
            Screen.fullScreen = false;
            SetScreenSize(1280, 800);
            InternetReachable = true;
        }

        public static void SetScreenSize(int w, int h)
        {
            Screen.width = w;
            Screen.height = h;
            Camera.SetPixelSize(w, h);
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Each Frame call advances game time by a fixed 1/60 s times timeScale in this stub,
            // unlike Unity, where deltaTime is the measured length of the last frame; as in Unity,
            // a timeScale of 0 stops Time.time.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // Also a fixed step per frame, regardless of wall-clock time, unlike Unity, where
            // realtimeSinceStartup follows the real clock.
            Time.realtimeSinceStartup += FrameTime;
            Networking.UnityWebRequest.AwaitInFlight();

            RunStarts();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Live && mb.m_Started && !mb.m_Destroyed)
                    Messages.Call(mb, mb.Msgs.Update);
            RunCoroutines(false);
            RunInvokes();
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Live && mb.m_Started && !mb.m_Destroyed)
                    Messages.Call(mb, mb.Msgs.LateUpdate);
            RunCoroutines(true);
            RunDestroys();
            if (s_PendingScene != null)
            {
                string name = s_PendingScene;
                AsyncOperation op = s_PendingOperation;
                s_PendingScene = null;
                s_PendingOperation = null;
                LoadScene(name);
                if (op != null)
                    op.m_Done = true;
            }
            Input.EndFrame();
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < frames; i++)
                Frame();
        }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
                    Messages.Call(mb, mb.Msgs.OnApplicationPause, paused);
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Awoken && !mb.m_Destroyed)
                    Messages.Call(mb, mb.Msgs.OnApplicationQuit);
            PlayerPrefs.Save();
        }

        public static void LoadScene(string name)
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad)
                    go.DestroyNow();
            s_ActiveScene = name;
            if (s_Scenes.TryGetValue(name, out Action build))
                build();
            else
                Debug.LogError("Scene '" + name + "' couldn't be loaded: no builder registered");
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (mb.m_Live && !mb.m_Started && !mb.m_Destroyed)
                    {
                        any = true;
                        mb.m_Started = true;
                        Messages.Call(mb, mb.Msgs.Start);
                    }
                }
                if (!any)
                    break;
            }
        }

        // Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            if (s_Destroys.Count == 0)
                return;
            List<KeyValuePair<Object, float>> due = s_Destroys.FindAll(d => Time.time + 1e-5f >= d.Value);
            s_Destroys.RemoveAll(d => Time.time + 1e-5f >= d.Value);
            foreach (KeyValuePair<Object, float> d in due)
                if (!d.Key.m_Destroyed)
                    d.Key.DestroyNow();
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Name = name };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
                if (!co.m_Done && !co.m_Stopped && co.Ready(endOfFrame))
                    Step(co);
            s_Coroutines.RemoveAll(co => co.m_Done || co.m_Stopped);
        }

        static void Step(Coroutine co)
        {
            while (true)
            {
                if (co.m_Stack.Count == 0)
                {
                    co.m_Done = true;
                    foreach (Coroutine waiter in s_Coroutines.ToArray())
                        if (!waiter.m_Done && !waiter.m_Stopped && waiter.m_Wait == Coroutine.Wait.Routine && waiter.m_WaitRoutine == co)
                            Step(waiter);
                    return;
                }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Stopped = true;
                    return;
                }
                if (co.m_Stopped)
                    return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                co.m_WaitFrame = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.Wait.Seconds;
                        co.m_WaitUntil = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.m_Done)
                            continue;
                        co.m_Wait = Coroutine.Wait.Routine;
                        co.m_WaitRoutine = other;
                        return;
                    case AsyncOperation op:
                        co.m_Wait = Coroutine.Wait.Condition;
                        co.m_WaitCondition = () => op.isDone;
                        return;
                }
                Func<bool> condition = y == null ? null : Condition(y);
                if (condition != null)
                {
                    co.m_Wait = Coroutine.Wait.Condition;
                    co.m_WaitCondition = condition;
                    return;
                }
                if (y is IEnumerator nested)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = Coroutine.Wait.NextFrame;
                return;
            }
        }

        // Any object with a bool keepWaiting (waits while true) or isDone (waits until true).
        static Func<bool> Condition(object y)
        {
            // This stub awaits any yielded object with such a property; Unity waits this way only
            // on CustomYieldInstruction (keepWaiting) and AsyncOperation (isDone) and treats other
            // yielded objects as a one-frame wait.
            Type t = y.GetType();
            PropertyInfo keep = t.GetProperty("keepWaiting", BindingFlags.Instance | BindingFlags.Public);
            if (keep != null && keep.PropertyType == typeof(bool))
                return () => !(bool)keep.GetValue(y);
            PropertyInfo done = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
            if (done != null && done.PropertyType == typeof(bool))
                return () => (bool)done.GetValue(y);
            return null;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)owner)
                    co.m_Stopped = true;
        }

        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)owner && co.m_Name == name)
                    co.m_Stopped = true;
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            if (owner.m_Destroyed)
                return;
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + delay });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0)
                return;
            List<InvokeEntry> due = s_Invokes.FindAll(e => Time.time + 1e-5f >= e.Due);
            due.Sort((a, b) => a.Due.CompareTo(b.Due));
            foreach (InvokeEntry e in due)
            {
                if (!s_Invokes.Contains(e))
                    continue;
                s_Invokes.Remove(e);
                if (e.Owner.m_Destroyed)
                    continue;
                MethodInfo m = Messages.Find(e.Owner.GetType(), e.Method);
                if (m == null)
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                else
                    Messages.Call(e.Owner, m);
            }
        }
    }
}
