using UnityEngine;
using TMPro;

using CoreFramework;

namespace War
{
	public sealed class StatText : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI m_header = null;
		[SerializeField]
		private TextMeshProUGUI m_value = null;

		/// <summary>
		/// Sets the header label of the stat.
		/// </summary>
		public void SetHeader(string header)
		{
			m_header.SafeText(header);
		}

		/// <summary>
		/// Sets the value text of the stat.
		/// </summary>
		public void SetValue(string value)
		{
			m_value.SafeText(value);
		}
	}
}
