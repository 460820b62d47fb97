// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), TextMesh Pro (TMPro) and
// UnityEngine.Audio: the components hold their values; nothing is drawn, laid out or heard.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
	}

	public class Slider : Selectable
	{
		float m_minValue;
		float m_maxValue = 1f;
		float m_value;

		public float minValue
		{
			get { return m_minValue; }
			set
			{
				m_minValue = value;
				this.value = m_value;
			}
		}

		public float maxValue
		{
			get { return m_maxValue; }
			set
			{
				m_maxValue = value;
				this.value = m_value;
			}
		}

		public float value
		{
			get { return m_value; }
			set { m_value = Mathf.Clamp(value, m_minValue, m_maxValue); }
		}

		public float normalizedValue
		{
			get { return System.Math.Abs(m_maxValue - m_minValue) < 1e-6f ? 0f : (m_value - m_minValue) / (m_maxValue - m_minValue); }
			set { this.value = Mathf.Lerp(m_minValue, m_maxValue, value); }
		}
	}

	public class ScrollRect : MonoBehaviour
	{
		// Serialized, as in Unity, so that it gets a placeholder standing in for the scene's object.
		[SerializeField] RectTransform m_content;

		float m_horizontalNormalizedPosition;

		public RectTransform content { get { return m_content; } set { m_content = value; } }
		public bool horizontal { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public Vector2 velocity { get; set; }

		public float horizontalNormalizedPosition
		{
			// Holds whatever was last set, clamped; Unity works it out from the content's position
			// against the viewport, so moving content does not change it here.
			get { return m_horizontalNormalizedPosition; }
			set { m_horizontalNormalizedPosition = Mathf.Clamp01(value); }
		}
	}

	public class AspectRatioFitter : MonoBehaviour
	{
		public float aspectRatio { get; set; } = 1f;
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler
	{
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public class EventSystem : MonoBehaviour
	{
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}
}

namespace TMPro
{
	using UnityEngine;

	public class TMP_Text : Graphic
	{
		string m_text = "";

		public string text { get { return m_text; } set { m_text = value; } }

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				color = new Color(c.r, c.g, c.b, value);
			}
		}

		public void SetText(string sourceText)
		{
			text = sourceText;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}
