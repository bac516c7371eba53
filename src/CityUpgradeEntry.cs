using TrueSync;

/// <summary>
/// A city upgrade running in a city: a repeated card raises count and adds to durationLeft.
/// </summary>
public class CityUpgradeEntry
{
	public CityUpgrade upgrade;
	public FP durationLeft;
	public int count;

	public CityUpgradeEntry(CityUpgrade upgrade, FP durationLeft)
	{
		this.upgrade = upgrade;
		this.durationLeft = durationLeft;
		this.count = 1;
	}
}
