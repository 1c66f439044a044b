// Stand-in for the Unity engine's object model: GameObject, components, transforms in a
// hierarchy, and MonoBehaviour's Invoke and coroutines. Plain behaviour, no renderer; the
// messages and the player loop are run by EngineHost. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string m_strName;
        public virtual string name { get { return m_strName; } set { m_strName = value; } }

        internal bool m_bDestroyed;

        /// <summary>
        /// Destroy sets the flag at once, so the object tests false straight away, unlike Unity,
        /// which holds destruction until after the current Update loop.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_bDestroyed;

        /// <summary>Marks the object destroyed, so that it tests false; null is let be.</summary>
        public static void Destroy(Object o) { if (!ReferenceEquals(o, null)) o.m_bDestroyed = true; }

        public static T FindObjectOfType<T>() where T : Object => EngineHost.FindObjectOfType<T>();

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public sealed class GameObject : Object
    {
        private bool m_bActiveSelf = true;
        internal readonly List<Component> m_arrComponents = new List<Component>();

        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string strName)
        {
            name = strName;
            // Every GameObject gets a RectTransform here, unlike Unity, where a new GameObject has
            // a plain Transform.
            transform = new RectTransform();
            transform.Attach(this);
            m_arrComponents.Add(transform);
            EngineHost.RegisterRoot(this);
        }

        public bool activeSelf => m_bActiveSelf;
        public bool activeInHierarchy => m_bActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool bActive)
        {
            if (m_bActiveSelf == bActive) return;
            List<Behaviour> arrBefore = EngineHost.EnabledBehavioursBelow(this);
            m_bActiveSelf = bActive;
            EngineHost.SendStateChanges(arrBefore, EngineHost.EnabledBehavioursBelow(this), this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            m_arrComponents.Add(c);
            EngineHost.FillSerializedFields(c);
            EngineHost.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type t) => m_arrComponents.FirstOrDefault(c => t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool bIncludeInactive = false) => transform.GetComponentInChildren<T>(bIncludeInactive);
        public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false) => transform.GetComponentsInChildren<T>(bIncludeInactive);
        internal IEnumerable<Component> Components => m_arrComponents;
    }

    public class Component : Object
    {
        private GameObject m_go;
        internal void Attach(GameObject go) { m_go = go; }
        public GameObject gameObject => m_go;
        public Transform transform => m_go == null ? null : m_go.transform;
        public override string name { get { return m_go == null ? base.name : m_go.name; } set { if (m_go != null) m_go.name = value; else base.name = value; } }

        public T GetComponent<T>()
        {
            foreach (Component c in m_go.m_arrComponents)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>() => m_go.m_arrComponents.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool bIncludeInactive = false)
        {
            T[] arr = GetComponentsInChildren<T>(bIncludeInactive);
            return arr.Length > 0 ? arr[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false)
        {
            List<T> arrFound = new List<T>();
            foreach (Transform t in EngineHost.Walk(transform))
            {
                if (bIncludeInactive || t.gameObject.activeInHierarchy) arrFound.AddRange(t.gameObject.m_arrComponents.OfType<T>());
            }
            return arrFound.ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        internal readonly List<Transform> m_arrChildren = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => m_parent;
        public int childCount => m_arrChildren.Count;
        public Transform GetChild(int i) => m_arrChildren[i];
        public IEnumerator GetEnumerator() => m_arrChildren.ToList().GetEnumerator();

        public Vector3 position
        {
            // The world position is the sum of the local positions up the chain; parents' rotation
            // and scale are left out, unlike Unity, which applies them.
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        /// <summary>The object's own rotation; parents' rotations are not added.</summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 v = m_parent == null ? Vector3.one : m_parent.lossyScale;
                return new Vector3(v.x * localScale.x, v.y * localScale.y, v.z * localScale.z);
            }
        }

        public void Rotate(float x, float y, float z)
        {
            Vector3 v = localRotation.eulerAngles;
            localRotation = Quaternion.Euler(v.x + x, v.y + y, v.z + z);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool bWorldPositionStays)
        {
            Vector3 v3World = position;
            List<Behaviour> arrBefore = EngineHost.EnabledBehavioursBelow(gameObject);
            if (m_parent != null) m_parent.m_arrChildren.Remove(this);
            else EngineHost.UnregisterRoot(gameObject);
            m_parent = newParent;
            if (m_parent != null) m_parent.m_arrChildren.Add(this);
            else EngineHost.RegisterRoot(gameObject);
            if (bWorldPositionStays) position = v3World;
            EngineHost.SendStateChanges(arrBefore, EngineHost.EnabledBehavioursBelow(gameObject), gameObject);
        }

        public void SetAsLastSibling()
        {
            List<Transform> arrSiblings = m_parent != null ? m_parent.m_arrChildren : null;
            if (arrSiblings == null) { EngineHost.UnregisterRoot(gameObject); EngineHost.RegisterRoot(gameObject); return; }
            arrSiblings.Remove(this);
            arrSiblings.Add(this);
        }

        public Transform Find(string strName)
        {
            Transform t = this;
            foreach (string strPart in strName.Split('/'))
            {
                t = t.m_arrChildren.FirstOrDefault(c => c.name == strPart);
                if (t == null) return null;
            }
            return t;
        }
    }

    /// <summary>A transform with a size; its rect is centred on its position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>The rect in screen pixels, from the position and the size.</summary>
        public Rect ScreenRect()
        {
            Vector3 p = position;
            return new Rect(p.x - sizeDelta.x / 2, p.y - sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        }
    }

    public class Behaviour : Component
    {
        private bool m_bEnabled = true;
        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled == value) return;
                bool bWas = isActiveAndEnabled;
                m_bEnabled = value;
                EngineHost.SendEnableChange(this, bWas);
            }
        }
        public bool isActiveAndEnabled => m_bEnabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public void Invoke(string strMethod, float fTime) => EngineHost.AddInvoke(this, strMethod, fTime);
        public void CancelInvoke() => EngineHost.CancelInvoke(this, null);
        public void CancelInvoke(string strMethod) => EngineHost.CancelInvoke(this, strMethod);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutine(this, routine);
    }

    public class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal object m_wait;
        internal int m_iFrameStarted;
        internal float m_fResumeTime;
        internal bool m_bDone;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_fSeconds;
        public WaitForSeconds(float fSeconds) { m_fSeconds = fSeconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
