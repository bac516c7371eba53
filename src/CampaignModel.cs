using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of maps in the scene (debug, arena or tutorial), each config naming its MapView.
/// </summary>
public class CampaignModel : MonoBehaviour
{
	[SerializeField]
	private List<MapConfig> maps;

	public List<MapConfig> Maps
	{
		get { return maps; }
	}
}
