// One language enum, named in two namespaces by the code: ENDGames.Localization.Locale here, and
// "Locale" wherever QuavaVo.Localization is imported (the alias below). Values are stored as ints in
// PlayerPrefs, so the order stays fixed.
global using Locale = ENDGames.Localization.Locale;

namespace ENDGames.Localization
{
	/// <summary>
	/// Languages by code. xx is "not set" (the default: the game's own language), zz a test
	/// language that shows keys.
	/// </summary>
	public enum Locale
	{
		xx,
		en,
		de,
		es,
		fr,
		pl,
		pt,
		ru,
		zz
	}
}

namespace QuavaVo.Localization
{
}

namespace LibQuavaVo.Localization
{
}
