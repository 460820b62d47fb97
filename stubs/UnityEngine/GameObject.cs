// Stand-in for UnityEngine.GameObject. Scenes and prefabs are not written, so a null serialized
// reference gets a blank placeholder: a child object with a component of the field's type. A blank
// placeholder hands out a component of any requested type that it does not hold yet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		readonly List<Component> m_components = new List<Component>();
		readonly Transform m_transform;
		bool m_activeSelf = true;
		internal bool m_placeholder;
		internal bool m_asset;
		internal Scene m_scene;

		static readonly HashSet<Type> s_filling = new HashSet<Type>();

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				if (!typeof(Transform).IsAssignableFrom(type))
				{
					AddComponent(type);
				}
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_asset = asset;
			// Every object gets a RectTransform in this stub, unlike Unity, which gives a new
			// GameObject a plain Transform and uses a RectTransform only for UI objects.
			m_transform = new RectTransform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (!asset)
			{
				SceneManager.AddRoot(this);
			}
		}

		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, whose setter throws for a tag that
		/// is not defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy { get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }
		public Scene scene { get { return m_transform.root.gameObject.m_scene; } }
		public GameObject gameObject { get { return this; } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if (wasActive != activeInHierarchy)
			{
				EngineLoop.OnActiveChanged(this, value);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return AddComponents(new[] { type })[0];
		}

		/// <summary>
		/// Adds the components together, as a prefab holds them: a serialized reference to a type
		/// that one of them has points at it; the rest get placeholders.
		/// </summary>
		internal List<Component> AddComponents(IEnumerable<Type> types)
		{
			var added = new List<Component>();
			foreach (Type type in types)
			{
				// Components listed in [RequireComponent] are not added along with the requested
				// type here, unlike Unity's AddComponent, which adds them.
				var component = (Component)Activator.CreateInstance(type, true);
				component.m_gameObject = this;
				m_components.Add(component);
				added.Add(component);
			}
			foreach (Component component in added)
			{
				FillSerializedFields(component);
			}
			foreach (Component component in added)
			{
				if (component is MonoBehaviour mb && !m_asset)
				{
					EngineLoop.Register(mb);
				}
			}
			return added;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			Component found = m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);
			if (found == null && m_placeholder && CanAdd(type))
			{
				found = AddComponent(type);
			}
			return found;
		}

		public T[] GetComponents<T>()
		{
			return m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
			if (found == null && m_placeholder && CanAdd(typeof(T)))
			{
				found = (T)(object)AddComponent(typeof(T));
			}
			return found;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}

		/// <summary>
		/// Inactive objects on the way up are searched too in this stub, unlike Unity's
		/// GetComponentInParent without includeInactive, which returns only components on active
		/// GameObjects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.parent)
			{
				T found = t.gameObject.m_components.Where(c => !c.m_destroyed).OfType<T>().FirstOrDefault();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		internal void RemoveComponent(Component c)
		{
			m_components.Remove(c);
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			found.AddRange(go.m_components.Where(c => !c.m_destroyed).OfType<T>());
			foreach (Transform child in go.m_transform.Children)
			{
				Collect(child.gameObject, includeInactive, found);
			}
		}

		static bool CanAdd(Type type)
		{
			return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Transform).IsAssignableFrom(type);
		}

		internal static bool IsSerialized(FieldInfo field)
		{
			return !field.IsStatic && !field.IsInitOnly && !field.IsLiteral && !field.IsDefined(typeof(NonSerializedAttribute), false)
				&& (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsSerialized(field))
					{
						yield return field;
					}
				}
			}
		}

		/// <summary>
		/// What a scene or prefab would hold: every null serialized reference gets a blank
		/// placeholder child, strings become empty, lists and serializable classes are created.
		/// </summary>
		void FillSerializedFields(Component component)
		{
			Type type = component.GetType();
			if (component is Transform || !s_filling.Add(type))
			{
				return;
			}
			try
			{
				foreach (FieldInfo field in SerializedFields(type))
				{
					if (field.GetValue(component) is object value && !(value is Object o && o == null))
					{
						continue;
					}
					Type ft = field.FieldType;
					if (ft == typeof(GameObject))
					{
						field.SetValue(component, CreatePlaceholder(FieldName(field)).gameObject);
					}
					else if (typeof(Component).IsAssignableFrom(ft))
					{
						Component sibling = m_components.FirstOrDefault(c => c != component && !(c is Transform) && ft.IsInstanceOfType(c));
						if (sibling != null)
						{
							field.SetValue(component, sibling);
						}
						else if (typeof(Transform).IsAssignableFrom(ft))
						{
							field.SetValue(component, CreatePlaceholder(FieldName(field)).transform);
						}
						else if (CanAdd(ft) && !s_filling.Contains(ft))
						{
							field.SetValue(component, CreatePlaceholder(FieldName(field)).AddComponent(ft));
						}
					}
					else
					{
						object plain = DefaultValue(ft);
						if (plain != null)
						{
							field.SetValue(component, plain);
						}
					}
				}
			}
			finally
			{
				s_filling.Remove(type);
			}
		}

		internal static object DefaultValue(Type ft)
		{
			if (ft == typeof(string))
			{
				return "";
			}
			if (ft.IsArray)
			{
				return Array.CreateInstance(ft.GetElementType(), 0);
			}
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(ft);
			}
			if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
				&& ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
			{
				return Activator.CreateInstance(ft);
			}
			return null;
		}

		static string FieldName(FieldInfo field)
		{
			return field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name;
		}

		GameObject CreatePlaceholder(string childName)
		{
			var go = new GameObject(childName, m_asset) { m_placeholder = true };
			go.transform.SetParent(m_transform, false);
			return go;
		}

		/// <summary>Instantiate: the same name, components and plain serialized values, on fresh placeholders.</summary>
		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var clone = new GameObject(original.name + "(Clone)", false) { m_placeholder = original.m_placeholder };
			if (parent != null)
			{
				clone.transform.SetParent(parent, false);
			}
			clone.m_activeSelf = original.m_activeSelf;
			EngineLoop.BeginBatch();
			try
			{
				List<Component> originals = original.m_components.Where(c => !(c is Transform) && !c.m_destroyed).ToList();
				List<Component> copies = clone.AddComponents(originals.Select(c => c.GetType()));
				for (int i = 0; i < originals.Count; i++)
				{
					foreach (FieldInfo field in SerializedFields(originals[i].GetType()))
					{
						object value = field.GetValue(originals[i]);
						// Only value types and strings are copied here; lists, arrays,
						// serializable classes and references keep what AddComponents filled in,
						// and children are not cloned. Unity's Instantiate copies every serialized
						// value and the whole hierarchy, remapping references inside it.
						if (value != null && !(value is Object) && (field.FieldType.IsValueType || value is string))
						{
							field.SetValue(copies[i], value);
						}
					}
				}
			}
			finally
			{
				EngineLoop.EndBatch();
			}
			return clone;
		}
	}
}
