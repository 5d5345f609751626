/*
 * Answers boost count and boost info requests from an array of option IDs, loading each entry's
 * option the first time it is asked for.
 */
using UnityEngine;

public class BoostListUI : MonoBehaviour
{
	
	public BoostListUI.SBoostInfo[] m_BoostInfo;
	
	protected void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "GetBoostCount", OnGetBoostCount );
		Messenger<int, BoostListUI.SBoostInfo>.AddListener( gameObject, "GetBoostInfoFromIndex", OnGetBoostFromIndex );
	}
	
	protected void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "GetBoostCount", OnGetBoostCount );
		Messenger<int, BoostListUI.SBoostInfo>.RemoveListener( gameObject, "GetBoostInfoFromIndex", OnGetBoostFromIndex );
	}
	
	public void OnGetBoostCount ( ref int BoostCount )
	{
		BoostCount = m_BoostInfo.Length;
	}
	
	public void OnGetBoostFromIndex ( ref int BoostIndex, ref BoostListUI.SBoostInfo Boost)
	{
		Boost = ByIndex( BoostIndex );
	}
	
	protected BoostListUI.SBoostInfo ByIndex( int index)
	{
		BoostListUI.SBoostInfo BoostInfo = null;
		if( 0 <= index && m_BoostInfo.Length > index )
		{
			BoostInfo = m_BoostInfo[ index ];
			// SBoostInfo is a class, so the option written through out stays on the array entry
			// and later requests skip the lookup. A failed lookup returns null.
			if( BoostInfo.option == null 
				&& !EndGamesAPIUtilities.GetOption( BoostInfo.optionID, out BoostInfo.option, ENDGames.Localization.Locale.xx) )
			{
				return null;
			}
		}
		
		return BoostInfo;
	}

	/// <summary>
	/// Serializable so optionID can be set in the inspector; option stays null until ByIndex fills
	/// it.
	/// </summary>
	[System.Serializable]
	public class SBoostInfo 
	{
		public int optionID;
		// post http load
		public QuavaVoAPIModels.Option option;
	}
}
