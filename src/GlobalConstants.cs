/// <summary>
/// Constants shared by the whole game.
/// </summary>
public static class GlobalConstants
{
	public const int DAYS_IN_WEEK = 7;
}
