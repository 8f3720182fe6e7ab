// Stand-in for Unity's UnityEngine.GameObject: components, active state with the lifecycle calls it
// triggers, tags, layers, scene membership, Find and BroadcastMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal Scene m_Scene;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Scene = SceneManager.SceneForNewObjects;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, whereas Unity throws when a tag not
        /// defined in the project's tag list is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is accepted here, whereas Unity only allows layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        public Scene scene => transform.root.gameObject.m_Scene;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_Active == value || m_Destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy)
            {
                EngineLoop.ActiveChanged(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return m_Transform;
            }
            if (type == typeof(RectTransform))
            {
                if (!(m_Transform is RectTransform))
                {
                    var rt = new RectTransform();
                    rt.TakeOver(m_Transform);
                    m_Components[0] = m_Transform = rt;
                }
                return m_Transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && GetComponent(req) == null)
                    {
                        AddComponent(req);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.RegisterBehaviour(mb);
            }
            if (activeInHierarchy)
            {
                EngineLoop.Wake(c);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false);
            return list.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive, false);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c)
                {
                    return c;
                }
            }
            return default;
        }

        bool Collect<T>(List<T> list, bool firstOnly)
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive, bool firstOnly)
        {
            if (includeInactive || activeInHierarchy)
            {
                Walk(m_Transform, list, includeInactive, firstOnly);
            }
        }

        static bool Walk<T>(Transform t, List<T> list, bool includeInactive, bool firstOnly)
        {
            if (t.gameObject.Collect(list, firstOnly))
            {
                return true;
            }
            foreach (Transform child in t.m_Children)
            {
                if ((includeInactive || child.gameObject.m_Active) && Walk(child, list, includeInactive, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
            {
                MethodInfo m = EngineLoop.FindMethod(mb.GetType(), methodName);
                if (m != null)
                {
                    received = true;
                    m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { parameter } : null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0 && go.name == name)
                {
                    return go;
                }
                if (slash >= 0 && go.name == name.Substring(0, slash).TrimStart('/'))
                {
                    Transform t = go.transform.Find(name.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
