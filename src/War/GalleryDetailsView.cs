/*
 * Gallery view extended with the trivia view that the details controller drives.
 */
using UnityEngine;
using UnityEngine.UI;

namespace War
{
	public sealed class GalleryDetailsView : GalleryView
	{
		[SerializeField] private TriviaView m_triviaView;

		// -------------------------------------------------------

		public TriviaView TriviaView
		{
			get { return m_triviaView; }
		}
	}
}
