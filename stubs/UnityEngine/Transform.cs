// Stand-in for UnityEngine.Transform, RectTransform, Rect and RectTransformUtility. Positions add up
// along the parents (no rotation or scale). A child whose position was never set sits where a
// horizontal layout group would put it: k_layoutSpacing apart by sibling index, so a row of slots
// has distinct x positions as the scene's layout would give them.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		public const float k_layoutSpacing = 100f;

		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition;
		bool m_positioned;

		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		internal List<Transform> Children { get { return new List<Transform>(m_children); } }

		public Vector3 localPosition
		{
			get
			{
				if (m_positioned || m_parent == null)
				{
					return m_localPosition;
				}
				return new Vector3(GetSiblingIndex() * k_layoutSpacing, 0f, 0f);
			}
			set
			{
				m_localPosition = value;
				m_positioned = true;
			}
		}

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		public void SetParent(Transform newParent)
		{
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, m_parent))
			{
				return;
			}
			Vector3 world = position;
			bool wasRoot = m_parent == null;
			Scene scene = gameObject.scene;
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = newParent;
			if (newParent != null)
			{
				newParent.m_children.Add(this);
				if (wasRoot)
				{
					SceneManager.RemoveRoot(gameObject);
				}
			}
			else if (!gameObject.m_asset)
			{
				gameObject.m_scene = scene;
				SceneManager.AddRoot(gameObject);
			}
			if (worldPositionStays && m_positioned)
			{
				position = world;
			}
		}

		public int GetSiblingIndex()
		{
			// A root always gives 0 here, while Unity gives a root's index among the scene's root
			// objects.
			return m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
				m_parent.m_children.Insert(System.Math.Max(0, System.Math.Min(index, m_parent.m_children.Count)), this);
			}
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public IEnumerator GetEnumerator()
		{
			return Children.GetEnumerator();
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(k_layoutSpacing, k_layoutSpacing);
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }

		public Vector2 anchoredPosition
		{
			// Always the same as localPosition; in Unity the anchored position is measured from
			// the anchors, so the two differ unless the anchors meet at the parent's pivot.
			get { return localPosition; }
			set { localPosition = value; }
		}

		public Rect rect { get { return new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y); } }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 size { get { return new Vector2(width, height); } }

		public bool Contains(Vector2 point)
		{
			// Both edges count as inside here; Unity's Rect.Contains leaves out the maximum x and
			// y edges.
			return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
		}
	}

	public static class RectTransformUtility
	{
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			if (rect == null)
			{
				return false;
			}
			Vector2 local = screenPoint - (Vector2)rect.position;
			return rect.rect.Contains(local);
		}
	}
}
