// Stand-in for the Unity engine's player loop: sends the scripts' messages by reflection, runs
// Invoke and coroutines on game time, keeps the input of the frame and the log. The host (the
// example, or a test) builds a scene, calls LoadScene, then Frame once a frame. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineHost
    {
        private class cInvoke { public MonoBehaviour owner; public string strMethod; public float fDue; public long iOrder; }

        private static List<GameObject> m_arrRoots = new List<GameObject>();
        private static HashSet<Behaviour> m_setAwoken = new HashSet<Behaviour>();
        private static HashSet<Behaviour> m_setStarted = new HashSet<Behaviour>();
        private static List<cInvoke> m_arrInvokes = new List<cInvoke>();
        private static List<Coroutine> m_arrCoroutines = new List<Coroutine>();
        private static List<Action> m_arrPendingPointer = new List<Action>();
        private static List<string> m_arrExceptions = new List<string>();
        private static Dictionary<(Type, string), MethodInfo> m_mapMethods = new Dictionary<(Type, string), MethodInfo>();
        private static StreamWriter m_log;
        private static long m_iInvokeOrder;

        public static bool Loaded { get; private set; }
        public static int FrameCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static IReadOnlyList<GameObject> Roots => m_arrRoots;

        /// <summary>Starts a fresh scene, as a new run of the game: no objects, time 0, no input.</summary>
        public static void NewScene(string strDataPath)
        {
            CloseLog();
            m_arrRoots = new List<GameObject>();
            m_setAwoken.Clear();
            m_setStarted.Clear();
            m_arrInvokes.Clear();
            m_arrCoroutines.Clear();
            m_arrPendingPointer.Clear();
            m_arrExceptions.Clear();
            Loaded = false;
            QuitRequested = false;
            FrameCount = 0;
            Time.time = 0;
            Time.deltaTime = 1f / 60f;
            Input.Reset();
            Screen.Reset();
            Cursor.Reset();
            RenderTexture.active = null;
            Steamworks.SteamUserStats.Reset();
            Application.persistentDataPath = strDataPath;
            Directory.CreateDirectory(strDataPath);
            ClearStaticEvents();
            EventSystem.current = new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        /// <summary>Loads the built scene: each active component gets Awake and OnEnable.</summary>
        public static void LoadScene()
        {
            Loaded = true;
            foreach (Behaviour b in EnabledBehaviours())
            {
                if (b.isActiveAndEnabled && !m_setAwoken.Contains(b)) { Awaken(b); Send(b, "OnEnable"); }
            }
        }

        /// <summary>One frame: Start, pointer events, Update, OnGUI, due Invokes, coroutines.</summary>
        public static void Frame(float fDeltaTime = 1f / 60f)
        {
            FrameCount++;
            Time.deltaTime = fDeltaTime;
            Time.time += fDeltaTime;
            Input.BeginFrame();

            // Unity also sends FixedUpdate and LateUpdate each frame, but this loop sends neither,
            // so those methods in a script never run here.
            List<Behaviour> arrActive = EnabledBehaviours().ToList();
            foreach (Behaviour b in arrActive)
            {
                if (b.isActiveAndEnabled && !m_setStarted.Contains(b)) { m_setStarted.Add(b); Send(b, "Start"); }
            }
            List<Action> arrPointer = m_arrPendingPointer.ToList();
            m_arrPendingPointer.Clear();
            foreach (Action a in arrPointer) Guard(a);
            foreach (Behaviour b in arrActive) if (b.isActiveAndEnabled && m_setStarted.Contains(b)) Send(b, "Update");
            // Unity calls OnGUI several times a frame, once for each GUI event such as Layout and
            // Repaint, but here it is called once a frame.
            foreach (Behaviour b in arrActive) if (b.isActiveAndEnabled && m_setStarted.Contains(b)) Send(b, "OnGUI");

            List<cInvoke> arrDue = m_arrInvokes.Where(i => i.fDue <= Time.time + 1e-4f).OrderBy(i => i.fDue).ThenBy(i => i.iOrder).ToList();
            foreach (cInvoke inv in arrDue)
            {
                if (!m_arrInvokes.Remove(inv)) continue;
                MethodInfo mi = FindMethod(inv.owner.GetType(), inv.strMethod);
                if (mi == null) { Debug.Log("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.strMethod + " couldn't be called."); continue; }
                Guard(() => mi.Invoke(inv.owner, null));
            }

            // In Unity, coroutines waiting on null or WaitForSeconds resume after Update and
            // before LateUpdate and OnGUI, but here they resume after OnGUI and the due Invokes. A
            // yielded value of any other kind, such as a nested IEnumerator, WaitUntil or another
            // Coroutine, passes none of the tests below or in the WaitForEndOfFrame pass, so
            // unlike Unity that coroutine is never resumed.
            foreach (Coroutine c in m_arrCoroutines.ToList())
            {
                if (c.m_bDone) continue;
                if (c.m_wait == null && c.m_iFrameStarted < FrameCount) Step(c);
                else if (c.m_wait is WaitForSeconds && Time.time + 1e-4f >= c.m_fResumeTime) Step(c);
            }
            foreach (Coroutine c in m_arrCoroutines.ToList())
            {
                if (!c.m_bDone && c.m_wait is WaitForEndOfFrame && c.m_iFrameStarted <= FrameCount) Step(c);
            }
            m_arrCoroutines.RemoveAll(c => c.m_bDone);
            Screen.ApplyPending();
            Input.EndFrame();
            m_log?.Flush();
        }

        /// <summary>Exceptions logged since the last call.</summary>
        public static List<string> TakeExceptions()
        {
            List<string> arr = m_arrExceptions.ToList();
            m_arrExceptions.Clear();
            return arr;
        }

        // ---- pointer input, handed to the event system at the next frame
        public static void QueuePointer(Action a) => m_arrPendingPointer.Add(a);

        // ---- hierarchy
        internal static void RegisterRoot(GameObject go) { m_arrRoots.Add(go); }
        internal static void UnregisterRoot(GameObject go) { m_arrRoots.Remove(go); }

        public static IEnumerable<Transform> Walk(Transform t)
        {
            yield return t;
            foreach (Transform c in t.m_arrChildren.ToList())
            {
                foreach (Transform d in Walk(c)) yield return d;
            }
        }

        /// <summary>Every object of the scene, in hierarchy order (later ones drawn on top).</summary>
        public static IEnumerable<GameObject> AllObjects() => m_arrRoots.ToList().SelectMany(r => Walk(r.transform)).Select(t => t.gameObject);

        private static IEnumerable<Behaviour> EnabledBehaviours() =>
            AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.Components.OfType<Behaviour>().ToList()).Where(b => b.enabled);

        internal static List<Behaviour> EnabledBehavioursBelow(GameObject go) =>
            Walk(go.transform).SelectMany(t => t.gameObject.Components.OfType<Behaviour>()).Where(b => b.isActiveAndEnabled).ToList();

        internal static void SendStateChanges(List<Behaviour> arrBefore, List<Behaviour> arrAfter, GameObject go)
        {
            if (!Loaded) return;
            foreach (Behaviour b in arrBefore.Where(b => !arrAfter.Contains(b)))
            {
                Send(b, "OnDisable");
                if (b is MonoBehaviour mb && !mb.gameObject.activeInHierarchy) StopCoroutines(mb);
            }
            foreach (Behaviour b in arrAfter.Where(b => !arrBefore.Contains(b)))
            {
                if (!b.isActiveAndEnabled) continue;
                Awaken(b);
                Send(b, "OnEnable");
            }
        }

        internal static void SendEnableChange(Behaviour b, bool bWas)
        {
            if (!Loaded) return;
            if (!bWas && b.isActiveAndEnabled) { Awaken(b); Send(b, "OnEnable"); }
            else if (bWas && !b.isActiveAndEnabled) Send(b, "OnDisable");
        }

        internal static void OnComponentAdded(Component c)
        {
            if (Loaded && c is Behaviour b && b.isActiveAndEnabled) { Awaken(b); Send(b, "OnEnable"); }
        }

        private static void Awaken(Behaviour b)
        {
            if (m_setAwoken.Add(b)) Send(b, "Awake");
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in AllObjects())
            {
                if (go is T tgo && go.activeInHierarchy) return tgo;
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.Components) if (c is T t) return t;
            }
            return null;
        }

        /// <summary>Sends a message to the UIBehaviours that are active, as a resized canvas does.</summary>
        internal static void SendToActive<T>(string strMessage) where T : Behaviour
        {
            if (!Loaded) return;
            foreach (Behaviour b in EnabledBehaviours().OfType<T>().ToList()) Send(b, strMessage);
        }

        // ---- messages
        private static MethodInfo FindMethod(Type t, string strName)
        {
            if (m_mapMethods.TryGetValue((t, strName), out MethodInfo mi)) return mi;
            for (Type tt = t; tt != null && mi == null; tt = tt.BaseType)
            {
                mi = tt.GetMethod(strName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            m_mapMethods[(t, strName)] = mi;
            return mi;
        }

        internal static void Send(Component c, string strMessage)
        {
            MethodInfo mi = FindMethod(c.GetType(), strMessage);
            if (mi != null) Guard(() => mi.Invoke(c, null));
        }

        private static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                LogException(inner);
            }
        }

        public static void LogException(Exception e)
        {
            m_arrExceptions.Add(e.GetType().Name + ": " + e.Message);
            Debug.Log(e.ToString());
        }

        // ---- Invoke
        internal static void AddInvoke(MonoBehaviour owner, string strMethod, float fTime)
        {
            m_arrInvokes.Add(new cInvoke { owner = owner, strMethod = strMethod, fDue = Time.time + Math.Max(fTime, 0), iOrder = m_iInvokeOrder++ });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string strMethod) =>
            m_arrInvokes.RemoveAll(i => i.owner == owner && (strMethod == null || i.strMethod == strMethod));

        // ---- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
            m_arrCoroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in m_arrCoroutines.Where(c => c.m_owner == owner && c.m_routine == routine)) c.m_bDone = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in m_arrCoroutines.Where(c => c.m_owner == owner)) c.m_bDone = true;
        }

        private static void Step(Coroutine c)
        {
            bool bMore = false;
            try { bMore = c.m_routine.MoveNext(); }
            catch (Exception e) { LogException(e); }
            if (!bMore) { c.m_bDone = true; return; }
            c.m_wait = c.m_routine.Current;
            c.m_iFrameStarted = FrameCount;
            if (c.m_wait is WaitForSeconds w) c.m_fResumeTime = Time.time + w.m_fSeconds;
        }

        // ---- serialized fields, as Unity's serializer leaves them for an object in a scene
        internal static void FillSerializedFields(object o, int iDepth = 0)
        {
            // Unity's serializer goes down to ten levels of nested objects, but here the fields of
            // an object nested five levels below the component are created and then left null.
            if (iDepth > 4) return;
            for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(fi.IsPublic || fi.GetCustomAttribute<SerializeField>() != null) || fi.IsNotSerialized || fi.IsInitOnly) continue;
                    if (fi.GetValue(o) != null) continue;
                    Type ft = fi.FieldType;
                    object oNew = null;
                    if (ft == typeof(string)) oNew = "";
                    else if (ft.IsArray) oNew = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) oNew = Activator.CreateInstance(ft);
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsSerializable && !ft.IsGenericType
                             && !(ft.Namespace ?? "").StartsWith("System") && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        oNew = Activator.CreateInstance(ft);
                        FillSerializedFields(oNew, iDepth + 1);
                    }
                    if (oNew != null) fi.SetValue(o, oNew);
                }
            }
        }

        /// <summary>A new run of the game starts with no listeners on the scripts' static events.</summary>
        private static void ClearStaticEvents()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                string strAsm = asm.GetName().Name ?? "";
                if (strAsm.StartsWith("System") || strAsm.StartsWith("Microsoft") || strAsm.StartsWith("xunit") || asm.IsDynamic) continue;
                Type[] arrTypes;
                try { arrTypes = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { arrTypes = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in arrTypes)
                {
                    if (t.ContainsGenericParameters) continue;
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (typeof(UnityEventBase).IsAssignableFrom(fi.FieldType) && fi.GetValue(null) is UnityEventBase ev) ev.RemoveAllListeners();
                    }
                }
            }
        }

        // ---- log
        internal static void WriteLog(string strLine)
        {
            if (string.IsNullOrEmpty(Application.persistentDataPath)) return;
            // Unity starts Player.log afresh at each launch, but this writer opens it to append,
            // so lines from earlier runs in the same folder stay above the new ones.
            if (m_log == null) m_log = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log"), true);
            m_log.WriteLine(strLine);
        }

        public static void CloseLog()
        {
            m_log?.Dispose();
            m_log = null;
        }
    }
}
