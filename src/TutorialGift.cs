/*
 * Serializable data pairing a card type ID with min and max bounds.
 */
using UnityEngine;

[System.Serializable]
public class TutorialGift
{
	public int cardTypeID;
	public int min;
	public int max;
}
