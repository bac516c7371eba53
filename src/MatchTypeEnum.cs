/// <summary>
/// The room property "mapType"; a room without it plays an arena map (0).
/// </summary>
public enum MatchTypeEnum
{
	Arena = 0,
	Tutorial = 1
}
