// The engine assets the main scene links (menu and effect prefabs, textures, sounds) are not written: each is a blank placeholder made from the declared type of the field that links it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
	/// <summary>
	/// Fills the links of the game's components the way a scene or prefab file would, with blank
	/// placeholders made by reflection over their fields:
	/// a link to a game type that the scene holds goes to the scene's object;
	/// a menu, or a field named ...Prefab, links a prefab: one placeholder per type, kept out of the
	/// running scene, built from a GameObject with that component whose own links are filled the same way;
	/// any other component or GameObject link is a child of the linking object (one per field, so that
	/// each can be shown or hidden on its own), down to a depth limit below which the type's prefab is linked;
	/// art (textures, materials, shaders, sounds) is a blank asset of the declared type.
	/// Data assets (TextAsset, ScriptableObject) stay unlinked: a blank one would be read as content.
	/// Strings, arrays and lists are empty rather than null, and [Serializable] classes are made, as the
	/// engine leaves every serialised field; a nested array, which the engine does not serialise, stays null.
	/// </summary>
	public sealed class Placeholders
	{
		private const int MaxDepth = 3;

		private readonly Assembly m_Game;
		private readonly GameObject m_Holder;
		private readonly Dictionary<Type, Object> m_Assets = new Dictionary<Type, Object>();
		private readonly List<Component> m_Scene = new List<Component>();

		public Placeholders(Assembly game)
		{
			m_Game = game;
			// Prefabs are not part of the running scene: under an inactive object nothing of them wakes
			// until the game instantiates a copy.
			m_Holder = new GameObject("Assets");
			m_Holder.SetActive(false);
			// Nor do they go with the scene: what outlives a load (DontDestroyOnLoad) keeps its prefabs.
			Object.DontDestroyOnLoad(m_Holder);
		}

		/// <summary>The inactive object the prefabs hang under.</summary>
		public GameObject Holder
		{
			get { return m_Holder; }
		}

		/// <summary>Lets links of this component's type go to it (for the game's own types).</summary>
		public void AddSceneObject(Component component)
		{
			m_Scene.Add(component);
		}

		public T Asset<T>() where T : Object
		{
			return (T)Asset(typeof(T));
		}

		/// <summary>The type's prefab or asset placeholder, made the first time it is asked for; null for data assets and abstract types.</summary>
		public Object Asset(Type type)
		{
			Object asset;
			if (m_Assets.TryGetValue(type, out asset))
				return asset;
			m_Assets[type] = null;
			if (type == typeof(GameObject))
			{
				asset = NewObject("GameObject", m_Holder);
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				if (!CanAdd(type))
					return null;
				GameObject go = NewObject(type.Name, m_Holder);
				Component c = NewComponent(go, type);
				m_Assets[type] = c;
				FillLinks(c, 1);
				return c;
			}
			else
			{
				asset = NewArt(type);
			}
			m_Assets[type] = asset;
			return asset;
		}

		/// <summary>Fills the component's empty links; depth is how far below a scene or prefab root it sits.</summary>
		public void FillLinks(Component owner, int depth)
		{
			FillFields(owner, owner.gameObject, depth);
		}

		/// <summary>An array field's entries, as many as the prefab holds: each linked as a single field of the element type would be.</summary>
		public Array Entries(Type elementType, string name, GameObject owner, int count, int depth)
		{
			Array entries = Array.CreateInstance(elementType, count);
			for (int i = 0; i < count; i++)
				entries.SetValue(Link(elementType, name + i, owner, depth), i);
			return entries;
		}

		// The fields of a component, or of a plain class the engine stores inside one (then host is the component's object).
		private void FillFields(object target, GameObject host, int depth)
		{
			for (Type t = target.GetType(); t != null && t.Assembly == m_Game; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialised(f))
						continue;
					object value = f.GetValue(target);
					if (value is Object o ? o != null : value != null)
						continue;
					object link = Link(f.FieldType, f.Name, host, depth);
					if (link != null)
						f.SetValue(target, link);
				}
			}
		}

		private object Link(Type type, string name, GameObject owner, int depth)
		{
			if (type == typeof(string))
				return string.Empty;
			if (type.IsArray)
				return type.GetArrayRank() == 1 && !type.GetElementType().IsArray ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			// A GameObject field named after a component type (XxxPrefab) links the prefab that carries it.
			Type carried = type == typeof(GameObject) && name.EndsWith("Prefab", StringComparison.Ordinal) ? m_Game.GetType(name.Substring(0, name.Length - "Prefab".Length)) : null;
			Component carrier = carried != null && typeof(Component).IsAssignableFrom(carried) ? Asset(carried) as Component : null;
			if (carrier != null)
				return carrier.gameObject;
			if (IsSerialisableClass(type))
			{
				// The engine stores such a class by value inside its owner: never null.
				if (depth >= MaxDepth || type.GetConstructor(Type.EmptyTypes) == null)
					return null;
				object inner = Activator.CreateInstance(type);
				FillFields(inner, owner, depth + 1);
				return inner;
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
				return null;
			Component inScene = m_Scene.Find(c => type.IsInstanceOfType(c) && c.GetType().Assembly == m_Game);
			if (inScene != null)
				return inScene;
			bool isObject = type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			if (!isObject || typeof(GWMenu).IsAssignableFrom(type) || name.EndsWith("Prefab", StringComparison.Ordinal) || depth >= MaxDepth)
				return Asset(type);
			if (type != typeof(GameObject) && !CanAdd(type))
				return null;
			GameObject child = NewObject(name, owner);
			if (type == typeof(GameObject))
				return child;
			if (type == typeof(Transform))
				return child.transform;
			Component added = NewComponent(child, type);
			FillLinks(added, depth + 1);
			return added;
		}

		private GameObject NewObject(string name, GameObject parent)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		private static Component NewComponent(GameObject go, Type type)
		{
			Component c = go.AddComponent(type);
			// A menu is pushed with its panel: the menu system sets the panel's depth.
			if (c is GWMenu && go.GetComponent<UIPanel>() == null)
				go.AddComponent<UIPanel>();
			return c;
		}

		private bool IsSerialisableClass(Type type)
		{
			return type.IsClass && !type.IsAbstract && type.Assembly == m_Game && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
		}

		private static bool CanAdd(Type type)
		{
			return !type.IsAbstract && !type.ContainsGenericParameters;
		}

		// The engine's rule: public or [SerializeField] instance fields that are not readonly or [NonSerialized].
		private static bool IsSerialised(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		// A blank art asset: made with the constructor of fewest parameters, each a name, a 1 or an
		// asset placeholder of its own type.
		private Object NewArt(Type type)
		{
			if (type.IsAbstract || type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type))
				return null;
			ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Array.Sort(ctors, (a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
			foreach (ConstructorInfo ctor in ctors)
			{
				ParameterInfo[] ps = ctor.GetParameters();
				object[] args = new object[ps.Length];
				bool usable = true;
				for (int i = 0; i < ps.Length && usable; i++)
				{
					Type p = ps[i].ParameterType;
					if (p == typeof(string))
						args[i] = type.Name;
					else if (p == typeof(int) || p == typeof(float))
						args[i] = Convert.ChangeType(1, p);
					else if (p == typeof(bool))
						args[i] = false;
					else if (typeof(Object).IsAssignableFrom(p) && p != type)
						usable = (args[i] = Asset(p)) != null;
					else
						usable = false;
				}
				if (!usable)
					continue;
					Object asset = (Object)ctor.Invoke(args);
				asset.name = type.Name;
				return asset;
			}
			return null;
		}
	}
}
