// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour. Lifecycle messages (Awake, Start,
// Update...) are found by name through reflection and called by EngineLoop; a MonoBehaviour made with `new`
// stays detached (no GameObject, no messages).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

        public bool CompareTag(string tag) => m_GameObject.CompareTag(tag);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    if (this is MonoBehaviour mb)
                    {
                        EngineLoop.EnabledChanged(mb);
                    }
                }
            }
        }

        internal void SetEnabledSilently(bool value) => m_Enabled = value;

        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled;
        internal Action[] m_Messages;

        /// <summary>
        /// No warning here for building one with new, whereas Unity warns that a MonoBehaviour must
        /// be added with AddComponent.
        /// </summary>
        public MonoBehaviour()
        {
            SerializationRules.FillNulls(this);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        /// <summary>
        /// An unknown method name throws NullReferenceException in this stub, since FindMethod
        /// gives null, whereas Unity logs that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
            => EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.FindMethod(GetType(), methodName).Invoke(this, null), methodName);
        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, routine, false);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, routine, false);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, null, true);
        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);
    }
}
