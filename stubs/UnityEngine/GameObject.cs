// Stand-in for the Unity engine API (GameObject: components, activation, messages, Find), written for this game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_DontDestroyOnLoad;
        private bool m_ActiveSelf = true;
        private readonly Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = (Transform)CreateComponent(typeof(Transform));
            EngineLoop.RegisterGameObject(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is accepted here, whereas Unity only allows layers 0 to 31 and reports an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>Camera.main looks for the tag MainCamera.</summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                    return false;
                Transform parent = m_Transform.parent;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        // Used while cloning: no messages.
        internal void SetActiveRaw(bool value)
        {
            m_ActiveSelf = value;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
                return;
            ChangeHierarchy(m_Transform, () => m_ActiveSelf = value);
        }

        // Runs a change that can flip activeInHierarchy of the hierarchy under root, and sends
        // Awake/OnEnable/OnDisable to the behaviours whose state changed.
        internal static void ChangeHierarchy(Transform root, Action change)
        {
            List<Transform> nodes = new List<Transform>();
            root.CollectHierarchy(nodes);
            bool[] before = new bool[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                before[i] = nodes[i].gameObject.activeInHierarchy;
            change();
            for (int i = 0; i < nodes.Count; i++)
            {
                GameObject go = nodes[i].gameObject;
                if (go.m_Destroyed)
                    continue;
                bool now = go.activeInHierarchy;
                if (before[i] && !now)
                    go.OnDeactivated();
                else if (!before[i] && now)
                    go.OnActivated();
            }
        }

        internal void OnActivated()
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (!activeInHierarchy)
                    return;
                Behaviour b = c as Behaviour;
                if (!ReferenceEquals(b, null) && !b.m_Destroyed)
                    b.RefreshLifeState();
            }
        }

        internal void OnDeactivated()
        {
            foreach (Component c in m_Components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (!ReferenceEquals(b, null) && !b.m_Destroyed)
                {
                    b.RefreshLifeState();
                    MonoBehaviour mb = b as MonoBehaviour;
                    if (!ReferenceEquals(mb, null))
                        mb.StopAllCoroutines();
                }
            }
        }

        // ---- components ----

        [ThreadStatic] internal static GameObject s_Constructing;

        internal Component CreateComponent(Type type)
        {
            GameObject previous = s_Constructing;
            s_Constructing = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_Constructing = previous;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null))
                EngineLoop.RegisterBehaviour(mb);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: not a component type: " + componentType);
            if (componentType == typeof(Transform))
                return m_Transform;
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = ((RequireComponent)attr).m_Type0;
                if (required != null && GetComponent(required) == null && !required.IsAbstract)
                    AddComponent(required);
            }
            Component c = CreateComponent(componentType);
            Behaviour b = c as Behaviour;
            if (!ReferenceEquals(b, null) && activeInHierarchy)
                b.RefreshLifeState();
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal void RemoveComponent(Component c)
        {
            m_Components.Remove(c);
        }

        /// <summary>
        /// Internal in this stub, whereas Unity's GameObject.GetComponent(Type) is public; a
        /// component counts as a match if it is the given type or derives from it.
        /// </summary>
        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                    return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            AddComponentsTo(result);
            return result.ToArray();
        }

        internal void AddComponentsTo<T>(List<T> result)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                    result.Add(t);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        /// <summary>
        /// Internal in this stub, whereas Unity's GameObject exposes this includeInactive overload
        /// publicly; game code reaches it through Component.GetComponentInChildren.
        /// </summary>
        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            List<Transform> nodes = new List<Transform>();
            m_Transform.CollectHierarchy(nodes);
            foreach (Transform t in nodes)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                T found = go.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        internal void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            List<Transform> nodes = new List<Transform>();
            m_Transform.CollectHierarchy(nodes);
            foreach (Transform t in nodes)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    t.gameObject.AddComponentsTo(results);
            }
        }

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name + "!");
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        /// <summary>
        /// Internal in this stub, whereas Unity's GameObject.BroadcastMessage(methodName,
        /// parameter, options) is public; game code passes a parameter through
        /// Component.BroadcastMessage.
        /// </summary>
        internal void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            List<Transform> nodes = new List<Transform>();
            m_Transform.CollectHierarchy(nodes);
            bool received = false;
            foreach (Transform t in nodes)
            {
                if (t.gameObject.activeInHierarchy)
                    received |= Messages.SendToObject(t.gameObject, methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver on " + name + "!");
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != first)
                    continue;
                if (rooted && !ReferenceEquals(go.transform.parent, null))
                    continue;
                if (slash < 0)
                    return go;
                Transform found = go.transform.Find(path.Substring(slash + 1));
                if (!ReferenceEquals(found, null) && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        internal override void OnDestroyNow()
        {
            base.OnDestroyNow();
            EngineLoop.UnregisterGameObject(this);
        }
    }
}
