using UnityEngine;

[System.Serializable]
public class TutorialPrerequisite
{

    public enum Type
    {
        OWNS_CITY,
        CONNECTION_ACTIVE,
        CONNECTION_INACTIVE,
        HAS_NO_UNITS,
		HAS_UNITS,
        REACHED_CITY_CAPACITY,
        TIME_LEFT,
		HAS_SOFT_CURRENCY,
		HAS_CARD
    }

    public Type type;
    public int playerID = -1;
    public int numUnits = -1;
    /// <summary>
    /// -1 means no specific city is checked.
    /// </summary>
    public int cityID = -1;					// set only to cityID != -1 for looking up in a spec. city OR 
    public int otherCityID = -1;
    /// <summary>
    /// -1 leaves the time check off.
    /// </summary>
    public int timeLeft = -1;				// either to check current game time (large number) or time left until next city update (small number)
    public int softCurrency = -1;			// will only be checked if softCurrency != -1 .. check game state to see if a certain amount of soft currency is available


	public int cardTypeID = -1; 			//will only be checked if cardTypeID != -1 .. check players deck only (if available), for availability of that card..
	public int cardAmount = -1;				//.. also, cardAmount is how many of the card we have to own

	/// <summary>
	/// Enforced prerequisites override the game state; only CONNECTION_ACTIVE honours this.
	/// </summary>
	[Tooltip("This prerequisite will be enforced, meaning it will override the game state and force itself to be true. Currently, only works for CONNECTION_ACTIVE!")]
	public bool enforced = false;

}
