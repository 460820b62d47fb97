using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CoreFramework
{
	/// <summary>Null-safe invocation: there may be no subscriber.</summary>
	public static class ActionExtensions
	{
		public static void SafeInvoke(this Action action)
		{
			action?.Invoke();
		}

		public static void SafeInvoke<T>(this Action<T> action, T arg)
		{
			action?.Invoke(arg);
		}

		public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
		{
			action?.Invoke(arg1, arg2);
		}

		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
		{
			action?.Invoke(arg1, arg2, arg3);
		}
	}

	public static class UnityExtensions
	{
		public static void SafeSetActive(this GameObject gameObject, bool active)
		{
			if (gameObject != null)
			{
				gameObject.SetActive(active);
			}
		}

		public static void SafeToggleActive(this GameObject gameObject)
		{
			if (gameObject != null)
			{
				gameObject.SetActive(!gameObject.activeSelf);
			}
		}

		/// <summary>Sets the text when the component exists, formatted when arguments are given.</summary>
		public static void SafeText(this TMP_Text textComponent, string text, params object[] args)
		{
			if (textComponent != null)
			{
				textComponent.text = args != null && args.Length > 0 ? string.Format(text, args) : text;
			}
		}

		/// <summary>Plays the state; the callback runs once it has played for its length.</summary>
		public static Coroutine PlayAnimation(this Animator animator, string state, Action onComplete = null)
		{
			if (animator == null)
			{
				return GlobalDirector.WaitForFrame(onComplete);
			}
			animator.Play(state);
			return GlobalDirector.WaitFor(animator.GetAnimationLength(state), onComplete);
		}

		public static float GetAnimationLength(this Animator animator, string state)
		{
			AnimationClip clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == state);
			return clip == null ? 0f : clip.length;
		}

		/// <summary>Stops a coroutine started through the global director; its callback never runs.</summary>
		public static void Stop(this Coroutine coroutine)
		{
			GlobalDirector.StopExecution(coroutine);
		}

		public static void Stop(this Tween tween, bool complete = false)
		{
			TweenUtils.Stop(tween, complete);
		}

		/// <summary>The children leave the transform at once, so it is empty before they are destroyed.</summary>
		public static void DestroyChildren(this Transform transform)
		{
			foreach (Transform child in transform)
			{
				child.SetParent(null, false);
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}

		public static int ActiveChildrenCount(this Transform transform)
		{
			return transform.Cast<Transform>().Count(child => child.gameObject.activeSelf);
		}
	}

	public static class DictionaryExtensions
	{
		public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			dictionary[key] = value;
		}

		public static void AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
		{
			foreach (KeyValuePair<TKey, TValue> pair in other)
			{
				dictionary[pair.Key] = pair.Value;
			}
		}

		public static void RemoveIfContained<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			dictionary.Remove(key);
		}
	}

	public static class StringExtensions
	{
		public static T AsEnum<T>(this string value)
		{
			return Json.JsonWrapper.AsEnum<T>(value);
		}

		/// <summary>Escapes text for a URL query (spaces as %20).</summary>
		public static string FormatURL(this string value)
		{
			return Uri.EscapeDataString(value ?? string.Empty);
		}
	}
}
