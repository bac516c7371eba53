using System;
using UnityEngine;

/// <summary>
/// The menu screen: login flow, the player's data, and the deck management panel.
/// </summary>
public class MainMenu : MonoBehaviour
{
	public static MainMenu instance;

	public DeckManagementPanel deckManagementPanel;

	void Awake()
	{
		instance = this;
	}

	public void OnAccountDetailsReceived(string displayName, string userId, string country, bool newPlayer)
	{
		throw new NotImplementedException("[menu] MainMenu.OnAccountDetailsReceived");
	}

	public bool IsMenuReady()
	{
		throw new NotImplementedException("[menu] MainMenu.IsMenuReady");
	}

	public void OnMenuReady()
	{
		throw new NotImplementedException("[menu] MainMenu.OnMenuReady");
	}

	public void HideDisplayNameDialog()
	{
		throw new NotImplementedException("[menu] MainMenu.HideDisplayNameDialog");
	}
}
