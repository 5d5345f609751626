/// <summary>
/// The menu's states, sent with "BeginMenuState" and "EndMenuState" (a match intro, the queue, the
/// dragon and weapon combiners...). None is no state.
/// </summary>
public enum MenuState
{
	None,
	Intro,
	Queue,
	MainMenuMapIntro,
	DragonCombine,
	WeaponCombine,
	DragonEvolveAnim
}
