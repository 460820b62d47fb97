/*
 * Sets up the details scene: it registers a local card factory, then creates a
 * GalleryDetailsController; the static ID carries the gallery's chosen card.
 */
using UnityEngine;
using CoreFramework;

namespace War
{
	public class GalleryDetailsLocalDirector : LocalDirector
	{
		public static string s_centeredCardID = string.Empty;
		[SerializeField] private GalleryDetailsView m_galleryDetailsView;
		
		// ---------------------------------
	
		protected override void OnRegisteringLocalServices()
		{
			m_factorySupplier.RegisterFactory<CardFactory>();
		}

		protected override void StartInitialisedState()
		{
			new GalleryDetailsController(this, m_galleryDetailsView);
		}
	}
}
