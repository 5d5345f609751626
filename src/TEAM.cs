/// <summary>
/// Team numbers as ints are 0 and 1; NONE (-1) is no team, as team fields start out.
/// </summary>
public class TEAM
{
	public enum ID
	{
		NONE = -1,
		TEAM_0 = 0,
		TEAM_1 = 1
	}
}
