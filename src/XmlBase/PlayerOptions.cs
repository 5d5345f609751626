namespace XmlBase
{
	/// <summary>
	/// Player options the match code looks for among a player's options, by option ID.
	/// </summary>
	public class PlayerOptions
	{
		public enum PlayerOptionEnum
		{
			/// <summary> The founder's option (Constants.Options.Founder): founders get their mark. </summary>
			RayeFlare = 280
		}
	}
}
