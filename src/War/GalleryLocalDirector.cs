/*
 * Sets up the gallery scene with a local card factory and a GalleryController; the static ID names
 * the card to snap to on return.
 */
using UnityEngine;
using CoreFramework;

namespace War
{
    public class GalleryLocalDirector : LocalDirector
	{
		public static string s_centeredCardID = string.Empty;
		[SerializeField] private GalleryView m_galleryView;
		
		// ---------------------------------
		
		protected override void OnRegisteringLocalServices()
		{
			m_factorySupplier.RegisterFactory<CardFactory>();
		}

		protected override void StartInitialisedState()
		{
			new GalleryController(this, m_galleryView);
		}
	}
}
