/*
 * Small stateless helpers: dictionary lookups with defaults, invariant-culture number text, a
 * random enum value, Resources prefab instancing, null-safe DOTween stopping and an inclusive long
 * range. The only calls between them are wrappers forwarding to GetNumberString and overloads
 * forwarding to the four-argument LoadAndInstantiateGameObject.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;

namespace CoreFramework
{
	public static class DictionaryUtils
	{
		public static TValue GetValueOrDefault<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			// A null dictionary gives the default instead of throwing.
			return dictionary != null && dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
		}

		public static int GetInt(Dictionary<string, object> dictionary, string key, bool assertIfMissing)
		{
			if (dictionary.TryGetValue(key, out object value))
			{
				return Json.JsonWrapper.AsInt(value);
			}
			// Fires only when assertIfMissing is set; a missing key returns 0 either way, so
			// callers cannot tell it from a stored 0.
			Debug.Assert(!assertIfMissing, "Missing key: " + key);
			return 0;
		}
	}

	/// <summary>Display formats of numbers, in the invariant culture.</summary>
	public static class TextUtils
	{
		public static string GetNumberString(long value)
		{
			// "N0" groups thousands with commas and drops decimals whatever the device locale:
			// 1234567 becomes "1,234,567".
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static string GetWeightString(long kilograms)
		{
			return GetNumberString(kilograms) + "kg";
		}

		public static string GetYear(long year)
		{
			return year.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetFormattedCurrencyString(long value)
		{
			return GetNumberString(value);
		}
	}

	public static class RandomUtils
	{
		public static T RandomEnum<T>()
		{
			Array values = Enum.GetValues(typeof(T));
			// Unity's int Range excludes its maximum, so indices run from 0 to Length - 1 and
			// every value can come up; an enum with no members leaves no index to read.
			return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
		}
	}

	/// <summary>Instances of Resources prefabs; null when the path holds no prefab, so callers can fall back.</summary>
	public static class ResourceUtils
	{
		public static GameObject LoadAndInstantiateGameObject(string path)
		{
			return LoadAndInstantiateGameObject(path, null, null);
		}

		public static GameObject LoadAndInstantiateGameObject(string path, string name)
		{
			return LoadAndInstantiateGameObject(path, null, name);
		}

		public static GameObject LoadAndInstantiateGameObject(string path, Transform parent)
		{
			return LoadAndInstantiateGameObject(path, parent, null);
		}

		public static GameObject LoadAndInstantiateGameObject(string path, Transform parent, string name)
		{
			GameObject prefab = Resources.Load<GameObject>(path);
			if (prefab == null)
			{
				return null;
			}
			GameObject instance = InstantiateGameObject(prefab, parent);
			// A null name keeps the prefab's own name, replacing the "(Clone)" suffix Unity adds.
			instance.name = name ?? prefab.name;
			return instance;
		}

		public static GameObject InstantiateGameObject(GameObject prefab, Transform parent)
		{
			return UnityEngine.Object.Instantiate(prefab, parent);
		}
	}

	public static class TweenUtils
	{
		/// <summary>Null-safe: complete runs the tween's callbacks at its end values, otherwise they are lost.</summary>
		public static void Stop(Tween tween, bool complete)
		{
			// A tween already killed or finished is skipped.
			if (tween != null && tween.IsActive())
			{
				tween.Kill(complete);
			}
		}
	}

	/// <summary>An inclusive range of values.</summary>
	public sealed class RangeLong
	{
		readonly long m_min;
		readonly long m_max;

		public RangeLong(long min, long max)
		{
			m_min = min;
			m_max = max;
		}

		public bool IsInRange(long value)
		{
			// Both ends count: new RangeLong(1, 5) holds 1 and 5 but not 0 or 6.
			return m_min <= value && value <= m_max;
		}

		public bool Contains(RangeLong other)
		{
			// A range contains itself and any range inside it that shares its ends.
			return m_min <= other.m_min && other.m_max <= m_max;
		}
	}
}
