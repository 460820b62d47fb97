// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), TextMesh Pro (TMPro) and
// UnityEngine.Audio: the components hold their values; nothing is drawn, laid out or heard.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;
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
		bool m_wholeNumbers;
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

		public bool wholeNumbers
		{
			get { return m_wholeNumbers; }
			set
			{
				m_wholeNumbers = value;
				this.value = m_value;
			}
		}

		public float value
		{
			get { return m_value; }
			set
			{
				float clamped = Mathf.Clamp(value, m_minValue, m_maxValue);
				m_value = m_wholeNumbers ? (float)System.Math.Round(clamped) : clamped;
			}
		}

		public float normalizedValue
		{
			get { return System.Math.Abs(m_maxValue - m_minValue) < 1e-6f ? 0f : (m_value - m_minValue) / (m_maxValue - m_minValue); }
			set { this.value = Mathf.Lerp(m_minValue, m_maxValue, value); }
		}
	}

	public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		// Serialized, as in Unity, so that they get placeholders standing in for the scene's objects.
		[SerializeField] RectTransform m_content;
		[SerializeField] RectTransform m_viewport;

		float m_horizontalNormalizedPosition;
		float m_verticalNormalizedPosition;

		public RectTransform content { get { return m_content; } set { m_content = value; } }
		public RectTransform viewport { get { return m_viewport; } set { m_viewport = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public float decelerationRate { get; set; } = 0.135f;
		public Vector2 velocity { get; set; }

		public float horizontalNormalizedPosition
		{
			get { return m_horizontalNormalizedPosition; }
			set { m_horizontalNormalizedPosition = Mathf.Clamp01(value); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_verticalNormalizedPosition; }
			set { m_verticalNormalizedPosition = Mathf.Clamp01(value); }
		}

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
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

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class EventSystem : MonoBehaviour
	{
		static EventSystem s_current;

		public static EventSystem current { get { return s_current; } }

		void OnEnable()
		{
			if (s_current == null)
			{
				s_current = this;
			}
		}

		void OnDisable()
		{
			if (ReferenceEquals(s_current, this))
			{
				s_current = null;
			}
		}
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
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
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
