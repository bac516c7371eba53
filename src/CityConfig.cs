/*
 * Holds serializable per-city settings: a city ID, lists of card type IDs and city IDs, and a
 * starting owner ID.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CityConfig  {

	public int cityID;

	[SerializeField]
	[Tooltip("List of card type IDs which are automatically applied to this city on init.")]
	public List<int> autoAppliedCards;

	[Tooltip("List of cities that this city will have an active connection to at the start of the game.")]
	public List<int> autoConnectedCities;

	/// <summary>
	/// Defaults to -1, which is outside the tooltip's &gt;=0 range.
	/// </summary>
	[Tooltip("If >=0, the city's owner is changed to this player on level start.")]
	public int ownerID = -1;

}
