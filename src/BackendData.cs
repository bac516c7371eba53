/// <summary>
/// The backend's JSON answers that DataManager caches, one GameData set per event key.
/// </summary>
[System.Serializable]
public class PlayerProfileData
{
	public ProfileDetails details;
}

[System.Serializable]
public class ProfileDetails
{
	public string displayName;
	public AccountData accountData;
}

[System.Serializable]
public class AccountData
{
	public int victoryPoints;
}

[System.Serializable]
public class PlayerActivityData
{
	public ActivityData activity;
}

[System.Serializable]
public class ActivityData
{
	public long creation;
	public long lastSeen;
}

[System.Serializable]
public class ModData
{
	public ModVersionData mod;
}

[System.Serializable]
public class ModVersionData
{
	public int versionID;
}

[System.Serializable]
public class LeaderboardData
{
	public LeaderboardEntryData leaderboardEntry;
}

[System.Serializable]
public class TutorialStatusData
{
	public TutorialStatus tutorialStatus;
}

[System.Serializable]
public class TutorialStatus
{
	public int hasFinished;
	public int nextStep;
}

[System.Serializable]
public class PrivateAccountData
{
	public PrivateDetails details;
}

[System.Serializable]
public class PrivateDetails
{
	public PrivateData privateData;
}

[System.Serializable]
public class PrivateData
{
	public int softCurrency;
	public CardLevelData[] cardLevels;
}

/// <summary>
/// The player's level of one card; a card without an entry is at level 1.
/// </summary>
[System.Serializable]
public class CardLevelData
{
	public int id;
	public int level;
}

[System.Serializable]
public class PackOpeningData
{
	public PackOpenings packOpenings;
}

/// <summary>
/// How many packs of each kind the player has opened.
/// </summary>
[System.Serializable]
public class PackOpenings
{
	public PackOpeningEntry[] packs;
}

[System.Serializable]
public class PackOpeningEntry
{
	public int packID;
	public int count;
}
