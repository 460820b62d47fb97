/*
 * Starts the main menu once the scene's director is initialised by creating its controller with
 * the view assigned in the Inspector.
 */
namespace War
{
	using CoreFramework;
	using UnityEngine;

	public sealed class MainMenuLocalDirector : LocalDirector
	{
		[SerializeField]
		MainMenuView m_mainMenuView = null;

		protected override void OnRegisteringLocalServices()
		{
		}

		protected override void StartInitialisedState()
		{
			new MainMenuController(this, m_mainMenuView);
		}
	}
}
