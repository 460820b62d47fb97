// Stand-in for DOTween (DG.Tweening): tweens run over the engine's simulated time, one frame handler
// advancing them all. Values move linearly (the ease is only stored); callbacks run as DOTween runs them.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>The curves the game names; the stand-in moves every tween evenly.</summary>
	public enum Ease
	{
		InCirc,
		InElastic,
		OutBack,
		InBounce,
		OutBounce,
		InOutBounce
	}

	public abstract class Tween
	{
		// Slack for sums of float frame times: 30 frames of 1/30 s end a 1 s tween.
		internal const float k_epsilon = 1e-4f;

		internal bool m_active = true;
		internal Sequence m_owner;
		internal TweenCallback m_onComplete;
		float m_elapsed;

		internal Tween()
		{
			DOTween.Add(this);
		}

		internal abstract float Duration { get; }

		/// <summary>Moves to the time (from this tween's start); false when its target has been destroyed.</summary>
		internal abstract bool Goto(float time);

		/// <summary>Sets the end values and runs the inner callbacks not yet run (not OnComplete).</summary>
		internal abstract void JumpToEnd();

		/// <summary>Stops without any callback.</summary>
		internal virtual void Stop()
		{
			m_active = false;
		}

		public void Kill(bool complete = false)
		{
			if (complete)
			{
				Complete();
			}
			else if (m_active)
			{
				Stop();
			}
		}

		public void Complete()
		{
			if (!m_active)
			{
				return;
			}
			JumpToEnd();
			Finish();
		}

		public bool IsActive()
		{
			return m_active;
		}

		internal void Finish()
		{
			// A callback may have killed it meanwhile.
			if (!m_active)
			{
				return;
			}
			m_active = false;
			DOTween.Invoke(m_onComplete);
		}

		/// <summary>One frame of a tween that no sequence drives.</summary>
		internal void Advance(float deltaTime)
		{
			m_elapsed += deltaTime;
			if (!Goto(m_elapsed))
			{
				Stop();
				return;
			}
			if (m_elapsed + k_epsilon >= Duration)
			{
				Finish();
			}
		}
	}

	public class Tweener : Tween
	{
		readonly Object m_target;
		readonly float m_duration;
		readonly Action m_capture;
		readonly Action<float> m_apply;
		bool m_started;

		/// <summary>capture reads the start value; apply sets the value at a fraction of the way.</summary>
		internal Tweener(Object target, float duration, Action capture, Action<float> apply)
		{
			m_target = target;
			m_duration = Math.Max(0f, duration);
			m_capture = capture;
			m_apply = apply;
		}

		internal static Tweener Create<T>(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			T start = default(T);
			return new Tweener(target, duration, () => start = getter(), f => setter(f >= 1f ? endValue : lerp(start, endValue, f)));
		}

		internal override float Duration { get { return m_duration; } }

		internal override bool Goto(float time)
		{
			if (!ReferenceEquals(m_target, null) && m_target == null)
			{
				return false;
			}
			Begin();
			m_apply(time + k_epsilon >= m_duration ? 1f : Math.Max(0f, time / m_duration));
			return true;
		}

		internal override void JumpToEnd()
		{
			Begin();
			m_apply(1f);
		}

		void Begin()
		{
			if (!m_started)
			{
				m_started = true;
				m_capture();
			}
		}
	}

	public sealed class Sequence : Tween
	{
		/// <summary>A tween or a callback at a position on the sequence's timeline.</summary>
		sealed class Item
		{
			internal float m_position;
			internal Tween m_tween;
			internal TweenCallback m_callback;
			internal bool m_done;
		}

		readonly List<Item> m_items = new List<Item>();
		float m_duration;
		bool m_started;

		internal Sequence()
		{
		}

		internal override float Duration { get { return m_duration; } }

		public Sequence Append(Tween t)
		{
			return Add(m_duration, t, null);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			return Add(atPosition, t, null);
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			return Add(m_duration, null, callback);
		}

		/// <summary>A sequence plays from its creation; nothing pauses it.</summary>
		public Sequence Play()
		{
			return this;
		}

		bool CanAdd()
		{
			if (m_started)
			{
				Debug.LogWarning("DOTween: a Sequence that has started cannot take more elements");
				return false;
			}
			return true;
		}

		Sequence Add(float position, Tween tween, TweenCallback callback)
		{
			if (!CanAdd())
			{
				return this;
			}
			if (tween != null)
			{
				if (tween.m_owner != null || ReferenceEquals(tween, this))
				{
					Debug.LogWarning("DOTween: a tween can be nested in one Sequence only");
					return this;
				}
				tween.m_owner = this;
				DOTween.Remove(tween);
			}
			var item = new Item { m_position = Math.Max(0f, position), m_tween = tween, m_callback = callback };
			// Kept in time order; items at the same time stay in the order they were added.
			int index = m_items.Count;
			while (index > 0 && m_items[index - 1].m_position > item.m_position)
			{
				index--;
			}
			m_items.Insert(index, item);
			m_duration = Math.Max(m_duration, item.m_position + (tween == null ? 0f : tween.Duration));
			return this;
		}

		internal override bool Goto(float time)
		{
			m_started = true;
			for (int i = 0; i < m_items.Count; i++)
			{
				Item item = m_items[i];
				if (!m_active)
				{
					return true;
				}
				if (item.m_done)
				{
					continue;
				}
				if (time + k_epsilon < item.m_position)
				{
					break;
				}
				if (item.m_tween == null)
				{
					item.m_done = true;
					DOTween.Invoke(item.m_callback);
				}
				else if (!item.m_tween.m_active)
				{
					item.m_done = true;
				}
				else
				{
					float local = time - item.m_position;
					if (!item.m_tween.Goto(local))
					{
						return false;
					}
					if (local + k_epsilon >= item.m_tween.Duration)
					{
						item.m_done = true;
						item.m_tween.Finish();
					}
				}
			}
			return true;
		}

		internal override void JumpToEnd()
		{
			m_started = true;
			for (int i = 0; i < m_items.Count; i++)
			{
				Item item = m_items[i];
				if (!m_active)
				{
					return;
				}
				if (item.m_done)
				{
					continue;
				}
				item.m_done = true;
				if (item.m_tween == null)
				{
					DOTween.Invoke(item.m_callback);
				}
				else
				{
					item.m_tween.Complete();
				}
			}
		}

		internal override void Stop()
		{
			base.Stop();
			foreach (Item item in m_items)
			{
				if (item.m_tween != null && item.m_tween.m_active)
				{
					item.m_tween.Stop();
				}
			}
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> s_tweens = new List<Tween>();

		static DOTween()
		{
			EngineLoop.AddFrameHandler(Update);
			EngineLoop.AddResetHandler(KillAll);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Tweener.Create<float>(null, () => getter(), v => setter(v), endValue, duration, Mathf.Lerp);
		}

		internal static void Add(Tween tween)
		{
			s_tweens.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			s_tweens.Remove(tween);
		}

		/// <summary>A callback that throws is logged and the tweens go on, as in DOTween's safe mode.</summary>
		internal static void Invoke(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void Update()
		{
			// Tweens made during this pass get their first update next frame.
			foreach (Tween tween in s_tweens.ToArray())
			{
				if (tween.m_active && tween.m_owner == null)
				{
					tween.Advance(Time.deltaTime);
				}
			}
			s_tweens.RemoveAll(t => !t.m_active || t.m_owner != null);
		}

		static void KillAll()
		{
			foreach (Tween tween in s_tweens.ToArray())
			{
				tween.Stop();
			}
			s_tweens.Clear();
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			// This returns the tween untouched, so the ease argument is dropped and every tween
			// here moves linearly, even when SetEase is never called. In DOTween, SetEase changes
			// the curve the tween follows, and a tween with no SetEase uses the default ease,
			// OutQuad, rather than a linear one.
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			if (t != null)
			{
				t.m_onComplete = action;
			}
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return Tweener.Create<Vector3>(target, () => target.localScale, v => target.localScale = v, Vector3.one * endValue, duration, Vector3.Lerp);
		}

		public static Tweener DOScaleX(this Transform target, float endValue, float duration)
		{
			return Tweener.Create<float>(target, () => target.localScale.x, x =>
			{
				Vector3 scale = target.localScale;
				target.localScale = new Vector3(x, scale.y, scale.z);
			}, endValue, duration, Mathf.Lerp);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return Tweener.Create<Vector3>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.Lerp);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return Tweener.Create<Vector3>(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Vector3.Lerp);
		}

		public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
		{
			return Tweener.Create<Vector2>(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, Vector2.Lerp);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return Tweener.Create<float>(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.Lerp);
		}

		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return Tweener.Create<Color>(target, () => target.color, v => target.color = v, endValue, duration, Color.Lerp);
		}

		public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
		{
			return Tweener.Create<float>(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.Lerp);
		}
	}
}
