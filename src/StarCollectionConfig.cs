/*
 * Defines a Unity asset listing star-collection reward steps, each a gift type (none, gold or
 * chest) with an int value, read by index through GetStep and GetDispalyName.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StarCollectionStep
{
	public enum GiftType {
		None,
		Gold,
		Chest
	}


	[SerializeField] GiftType giftType;
	public GiftType StepGiftType {
		get {
			return giftType;
		}
	}


	[SerializeField] int value;
	public int Value {
		get {
			return value;
		}
	}

	public override string ToString ()
	{
		return giftType.ToString () + " ( " + value + " )";
	}
}

[CreateAssetMenu(menuName = "Blitz/Mod/StarCollectionConfig")]
public class StarCollectionConfig : ScriptableObject {

	[Header ("Please Enter Steps")]
	[SerializeField] List<StarCollectionStep> steps;
	public int StepCount {
		get {
			return steps.Count;
		}
	}

	public StarCollectionStep GetStep(int index) {
		// An index at or past the end gives null rather than throwing; a negative index is passed
		// on to the list indexer.
		if (index < steps.Count) {
			return steps [index];
		}

		return null;
	}

	public string GetDispalyName (int index)
	{
		return steps [index].ToString ();
	}
}
