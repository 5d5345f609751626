/// <summary>
/// The game's UI constants: the two teams as the match screens show them.
/// </summary>
public class GameUI
{
	public enum PlayerTeam
	{
		Team0 = 0,
		Team1 = 1
	}
}
