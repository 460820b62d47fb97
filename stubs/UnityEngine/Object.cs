// Stand-in for the Unity engine (UnityEngine.Object, Component, Behaviour, MonoBehaviour, ScriptableObject
// and the attributes the scripts use): objects live in memory and are driven by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	public class Object
	{
		internal bool m_destroyed;

		string m_name;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public override string ToString()
		{
			// Gives only the name; Unity's Object.ToString adds the type in parentheses after it.
			return name;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static void Destroy(Object obj)
		{
			EngineLoop.Destroy(obj, false);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				// Moves the whole root of a child object to DontDestroyOnLoad; Unity only warns
				// and does nothing for an object that is not a root.
				SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
			}
		}

		public static GameObject Instantiate(GameObject original)
		{
			return GameObject.Clone(original, null);
		}

		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			return GameObject.Clone(original, parent);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			if (original is GameObject go)
			{
				return GameObject.Clone(go, parent) as T;
			}
			if (original is Component c)
			{
				return GameObject.Clone(c.gameObject, parent).GetComponent(c.GetType()) as T;
			}
			// Only GameObjects and Components can be cloned here; Unity can also instantiate other
			// objects such as ScriptableObjects.
			throw new NotSupportedException("Instantiate of " + typeof(T).Name);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in SceneManager.AllRootObjects())
			{
				if (go.activeInHierarchy)
				{
					found.AddRange(go.GetComponentsInChildren<Component>().OfType<T>());
				}
			}
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (this is MonoBehaviour mb && mb.m_awoken && gameObject.activeInHierarchy)
				{
					EngineLoop.SendMessage(mb, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineLoop.StopCoroutine(routine);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			return new T { name = typeof(T).Name };
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type);
			so.name = type.Name;
			return so;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	/// <summary>Blank: the stand-in draws nothing.</summary>
	public class Sprite : Object { }

	public class AudioClip : Object { }
}
