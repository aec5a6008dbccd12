// Stand-in for the Unity engine API (Component, Behaviour, ScriptableObject, attributes), written for this game's calls.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Component()
        {
            // Set while GameObject.AddComponent constructs the component, so that field
            // initialisers and constructors can already reach their object.
            m_GameObject = GameObject.s_Constructing;
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(m_GameObject, null) ? null : m_GameObject.transform; }
        }

        public override string name
        {
            get { return ReferenceEquals(m_GameObject, null) ? base.name : m_GameObject.name; }
            set
            {
                if (ReferenceEquals(m_GameObject, null))
                    base.name = value;
                else
                    m_GameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>(false);
        }

        public void SendMessage(string methodName, object value)
        {
            m_GameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName)
        {
            m_GameObject.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            m_GameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            m_GameObject.BroadcastMessage(methodName, null, options);
        }

    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (!m_Destroyed && !ReferenceEquals(m_GameObject, null))
                    RefreshLifeState();
            }
        }

        // Used while cloning: no messages.
        internal void SetEnabledRaw(bool value)
        {
            m_Enabled = value;
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy; }
        }

        // Brings Awake/OnEnable/OnDisable up to date with the object's active state and enabled flag.
        internal void RefreshLifeState()
        {
            bool active = !m_Destroyed && m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Messages.Invoke(this, "Awake");
                if (m_Destroyed || !m_GameObject.activeInHierarchy)
                    return;
            }
            bool shouldBeEnabled = active && m_Enabled;
            if (shouldBeEnabled && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Messages.Invoke(this, "OnEnable");
            }
            else if (!shouldBeEnabled && m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Invoke(this, "OnDisable");
            }
        }
    }

    /// <summary>
    /// Has an empty body, so this stub has no ScriptableObject.CreateInstance, which Unity provides
    /// for making instances of these assets.
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    // No usage restriction: the game also puts it on classes, properties and methods.
    public sealed class HideInInspector : Attribute
    {
    }

    // No usage restriction: the game also puts it on classes, properties and methods.
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class Header : Attribute
    {
        public readonly string header;

        public Header(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class Tooltip : Attribute
    {
        public readonly string tooltip;

        public Tooltip(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;

        /// <summary>
        /// Takes a single required type only, whereas Unity's RequireComponent also has
        /// constructors that take two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string componentMenu;

        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }
    }

    // No usage restriction: the game also puts it on classes, properties and methods.
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
