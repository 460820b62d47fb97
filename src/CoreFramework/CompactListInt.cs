using System.Collections.Generic;
using System.Linq;

namespace CoreFramework
{
	/// <summary>A set of small integers (card and cover indices) saved compactly as ranges, e.g. "0-4,7".</summary>
	public sealed class CompactListInt
	{
		readonly SortedSet<int> m_values = new SortedSet<int>();

		public int Count { get { return m_values.Count; } }

		public void Add(int value)
		{
			m_values.Add(value);
		}

		public void Remove(int value)
		{
			m_values.Remove(value);
		}

		public bool Contains(int value)
		{
			return m_values.Contains(value);
		}

		public void Clear()
		{
			m_values.Clear();
		}

		public object Serialize()
		{
			var ranges = new List<string>();
			int[] values = m_values.ToArray();
			for (int i = 0; i < values.Length; i++)
			{
				int start = values[i];
				while (i + 1 < values.Length && values[i + 1] == values[i] + 1)
				{
					i++;
				}
				ranges.Add(start == values[i] ? start.ToString() : start + "-" + values[i]);
			}
			return string.Join(",", ranges);
		}

		public void Deserialize(object data)
		{
			m_values.Clear();
			string text = data as string;
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			foreach (string range in text.Split(','))
			{
				int dash = range.IndexOf('-', 1);
				int start = int.Parse(dash < 0 ? range : range.Substring(0, dash));
				int end = dash < 0 ? start : int.Parse(range.Substring(dash + 1));
				for (int value = start; value <= end; value++)
				{
					m_values.Add(value);
				}
			}
		}
	}
}
