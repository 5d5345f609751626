/// <summary>
/// Option IDs the lobby recognises in a player's option updates. The values are the game data's
/// option IDs and must match the options the web API serves.
/// </summary>
public class QuavaVoAPIConstants
{
	public enum kBaseOptionID
	{
		SPECIAL_FORGE_CONSTRUCT = 4343,	// a forge construct holding a random dragon reward
		DRAGON_REWARD_TIER_2 = 4344,	// rare reward, announced lobby-wide
		DRAGON_REWARD_TIER_3 = 4345		// rarer reward, announced lobby-wide
	}
}
