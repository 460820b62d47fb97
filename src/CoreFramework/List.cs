using System.Collections.Generic;
using System.Linq;

namespace CoreFramework
{
	/// <summary>List helpers, callable as extensions or as List.X(list, ...). Randomness comes from UnityEngine.Random.</summary>
	public static class List
	{
		public static void AddUnique<T>(this List<T> list, T item)
		{
			if (!list.Contains(item))
			{
				list.Add(item);
			}
		}

		public static void RemoveIfContained<T>(this List<T> list, T item)
		{
			list.Remove(item);
		}

		public static void RemoveIfContained<T>(this List<T> list, List<T> items)
		{
			foreach (T item in items)
			{
				list.Remove(item);
			}
		}

		public static void Shuffle<T>(this List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}

		public static T GetRandom<T>(this List<T> list)
		{
			return list.Count == 0 ? default(T) : list[UnityEngine.Random.Range(0, list.Count)];
		}

		/// <summary>A random element, removed from the list.</summary>
		public static T ExtractRandom<T>(this List<T> list)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			int index = UnityEngine.Random.Range(0, list.Count);
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}

		/// <summary>Up to count random elements, removed from the list.</summary>
		public static List<T> ExtractRandoms<T>(this List<T> list, int count)
		{
			var extracted = new List<T>();
			while (extracted.Count < count && list.Count > 0)
			{
				extracted.Add(list.ExtractRandom());
			}
			return extracted;
		}

		/// <summary>Up to count different random elements; the list is left as it is.</summary>
		public static List<T> GetDistinctRandoms<T>(this List<T> list, int count)
		{
			return list.Distinct().ToList().ExtractRandoms(count);
		}

		public static T GetFirst<T>(this List<T> list)
		{
			return list.Count == 0 ? default(T) : list[0];
		}
	}
}
