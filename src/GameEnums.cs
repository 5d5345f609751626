// Small enums and constants of the game that several files name.

/// <summary>
/// Option IDs of the customized options (the war mark spent to reclaim a match reward in full).
/// </summary>
public enum ECustomizedOptionTypes
{
	WarMark = 128
}

/// <summary>
/// Child options of a ship option that weight it in random ship picks: skins bought for it
/// (ENTITY_SHIP_SKIN) and cosmetics (ENTITY_SHIP_COSMETIC). The values are option IDs.
/// </summary>
public enum eEntity
{
	ENTITY_SHIP_SKIN = 5611,
	ENTITY_SHIP_COSMETIC = 5612
}

/// <summary>
/// Why a match could not be set up; the value is sent as the discipline code of the ban that
/// follows (Player_Leaving: the soft ban of leaving during team setup).
/// </summary>
public enum MatchSetFailureReason
{
	Player_Leaving = 2
}

/// <summary> A lobby client's boost slots; Size is their number. </summary>
public enum BoostType
{
	Primary,
	Secondary,
	Size
}

/// <summary> A lobby client's optional (perk) slots; Size is their number. </summary>
public enum OptionalType
{
	Primary,
	Secondary,
	Size
}

/// <summary>
/// Values for an effect's team override when playing it: None leaves the effect the team of the
/// object playing it.
/// </summary>
public static class EffectUniqueIDs
{
	public const int None = -2;
}
