// Stand-in for the Unity engine API (Instantiate: deep clone of a hierarchy with its components' serialised fields, references inside the clone remapped), written for this game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        // Engine types (this stand-in) keep state in private fields; other types follow the serialisation rule.
        private static bool IsEngineType(Type t)
        {
            return t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.", StringComparison.Ordinal));
        }
        private const int MaxDepth = 10;

        private sealed class Map
        {
            internal readonly Dictionary<Object, Object> Objects = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);

            internal Object Remap(Object o)
            {
                Object mapped;
                return !ReferenceEquals(o, null) && Objects.TryGetValue(o, out mapped) ? mapped : o;
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject;
            Component sourceComponent = original as Component;
            if (ReferenceEquals(sourceRoot, null) && !ReferenceEquals(sourceComponent, null))
                sourceRoot = sourceComponent.gameObject;
            if (ReferenceEquals(sourceRoot, null))
                return CloneAsset(original);

            Map map = new Map();
            List<Transform> nodes = new List<Transform>();
            sourceRoot.transform.CollectHierarchy(nodes);

            // The clone is built inactive, so that no message runs before it is complete.
            GameObject root = null;
            foreach (Transform src in nodes)
            {
                GameObject srcGo = src.gameObject;
                GameObject dst = new GameObject(srcGo.name);
                dst.SetActiveRaw(false);
                dst.layer = srcGo.layer;
                dst.tag = srcGo.tag;
                map.Objects[srcGo] = dst;
                map.Objects[src] = dst.transform;
                dst.transform.localPosition = src.localPosition;
                dst.transform.localRotation = src.localRotation;
                dst.transform.localScale = src.localScale;
                if (root == null)
                    root = dst;
                else
                    dst.transform.AttachRaw((Transform)map.Remap(src.parent));
            }
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            foreach (Transform src in nodes)
            {
                GameObject dst = (GameObject)map.Remap(src.gameObject);
                foreach (Component c in src.gameObject.m_Components)
                {
                    if (c is Transform || c.m_Destroyed)
                        continue;
                    Component copy = dst.CreateComponent(c.GetType());
                    map.Objects[c] = copy;
                    pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                }
            }
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                if (pair.Key is Behaviour sb)
                    ((Behaviour)pair.Value).SetEnabledRaw(sb.enabled);
                if (IsEngineType(pair.Key.GetType()))
                    CopyOwnFields(pair.Key, pair.Value, pair.Key is Behaviour ? typeof(Behaviour) : typeof(Component));
                else
                    CopySerializedFields(pair.Key, pair.Value, map, 0);
            }

            root.name = sourceRoot.name + "(Clone)";
            Transform rt = root.transform;
            if (ReferenceEquals(parent, null) || worldSpace)
            {
                rt.localRotation = sourceRoot.transform.rotation;
                rt.localPosition = sourceRoot.transform.position;
                rt.localScale = sourceRoot.transform.lossyScale;
            }
            if (!ReferenceEquals(parent, null))
                rt.SetParent(parent, worldSpace);
            if (rotation.HasValue)
                rt.rotation = rotation.Value;
            if (position.HasValue)
                rt.position = position.Value;

            // Now the objects take their real active state: Awake and OnEnable run where they are active.
            foreach (Transform src in nodes)
            {
                if (!ReferenceEquals(src, sourceRoot.transform))
                    ((GameObject)map.Remap(src.gameObject)).SetActiveRaw(src.gameObject.activeSelf);
            }
            bool rootActive = sourceRoot.activeSelf;
            GameObject.ChangeHierarchy(rt, () => root.SetActiveRaw(rootActive));

            return ReferenceEquals(sourceComponent, null) ? root : map.Remap(sourceComponent);
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)s_MemberwiseClone.Invoke(original, null);
            copy.AssignNewInstanceId();
            copy.m_Destroyed = false;
            CopyOwnFields(original, copy, typeof(Object));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Stand-in types keep their state in private fields: copy them all, with collections copied.
        private static void CopyOwnFields(object source, object target, Type stopAt)
        {
            for (Type t = source.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(source);
                    if (value is Array array)
                        value = array.Clone();
                    else if (value != null && value.GetType().IsGenericType && value is IEnumerable && !(value is string))
                    {
                        Type vt = value.GetType();
                        Type def = vt.GetGenericTypeDefinition();
                        if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
                            value = Activator.CreateInstance(vt, value);
                    }
                    f.SetValue(target, value);
                }
            }
        }

        private static void CopySerializedFields(object source, object target, Map map, int depth)
        {
            foreach (FieldInfo f in SerializedFields.Of(source.GetType(), typeof(Object)))
            {
                object value;
                if (TryCopyValue(f.GetValue(source), f.FieldType, map, depth, out value))
                    f.SetValue(target, value);
            }
        }

        // The engine's copy of a serialised value; false for values it does not serialise (the clone keeps its own).
        private static bool TryCopyValue(object value, Type type, Map map, int depth, out object result)
        {
            result = null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                result = map.Remap(value as Object);
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
            {
                result = value;
                return true;
            }
            if (depth >= MaxDepth)
                return false;
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                if (value == null)
                    return true;
                Type element = type.GetElementType();
                Array src = (Array)value;
                Array dst = Array.CreateInstance(element, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    object item;
                    if (!TryCopyValue(src.GetValue(i), element, map, depth + 1, out item))
                        return false;
                    dst.SetValue(item, i);
                }
                result = dst;
                return true;
            }
            if (SerializedFields.IsListType(type))
            {
                if (value == null)
                    return true;
                Type element = type.GetGenericArguments()[0];
                IList dst = (IList)Activator.CreateInstance(type);
                foreach (object entry in (IList)value)
                {
                    object item;
                    if (!TryCopyValue(entry, element, map, depth + 1, out item))
                        return false;
                    dst.Add(item);
                }
                result = dst;
                return true;
            }
            if (type.IsValueType && IsEngineType(type))
            {
                result = value;
                return true;
            }
            if (SerializedFields.IsSerializableValue(type))
            {
                // Unity's serialiser keeps no null in a field of a serialisable class and gives
                // the clone a new default instance instead; in this stub a null stays null.
                if (value == null)
                    return true;
                // Like the engine's deserialiser, a class without a parameterless constructor is made without one.
                Type kind = value.GetType();
                object copy = kind.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(kind, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(kind);
                CopySerializedFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            // A serialised callback (a button's click target) on an object of the copied hierarchy calls the copy's object.
            if (typeof(Delegate).IsAssignableFrom(type) && value is Delegate callback && callback.Target is Object target && callback.GetInvocationList().Length == 1)
            {
                // Unity's serialiser does not copy plain delegate fields, so in Unity the clone
                // keeps whatever its own initialisers give; this stub copies a single-target
                // callback and binds it to the matching object in the clone.
                result = Delegate.CreateDelegate(type, map.Remap(target), callback.Method);
                return true;
            }
            return false;
        }
    }
}
