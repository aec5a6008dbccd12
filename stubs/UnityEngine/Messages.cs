// Stand-in for the Unity engine API (messages such as Awake/Update/SendMessage called by name, private methods included), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_Cache = new Dictionary<(Type, string, bool), MethodInfo>();

        // The most derived method of that name, public or not, taking no parameter or (withArg) one.
        private static MethodInfo Find(Type type, string name, bool withArg)
        {
            var key = (type, name, withArg);
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found))
                return found;
            found = null;
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                MethodInfo zero = null, one = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                        continue;
                    int n = m.GetParameters().Length;
                    if (n == 0)
                        zero = m;
                    else if (n == 1)
                        one = m;
                }
                found = withArg ? (one ?? zero) : zero;
                if (found != null)
                    break;
            }
            s_Cache[key] = found;
            return found;
        }

        internal static bool Invoke(object target, string name)
        {
            return Call(target, Find(target.GetType(), name, false), null);
        }

        internal static bool Invoke(object target, string name, object arg)
        {
            return Call(target, Find(target.GetType(), name, true), arg);
        }

        private static bool Call(object target, MethodInfo method, object arg)
        {
            if (method == null)
                return false;
            object result;
            try
            {
                ParameterInfo[] ps = method.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { ConvertArg(arg, ps[0].ParameterType) };
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return true;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return true;
            }
            // A message method written as a coroutine (IEnumerator Start()) runs as one.
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && !ReferenceEquals(mb, null) && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
                mb.StartCoroutine(routine);
            return true;
        }

        private static object ConvertArg(object arg, Type type)
        {
            if (arg == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(arg))
                return arg;
            if (arg is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                return Convert.ChangeType(arg, type);
            return arg;
        }

        // SendMessage: every MonoBehaviour on the object that has the method, enabled or not.
        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (ReferenceEquals(mb, null) || mb.m_Destroyed)
                    continue;
                received |= value == null ? Invoke(mb, name) : Invoke(mb, name, value);
            }
            return received;
        }
    }
}
