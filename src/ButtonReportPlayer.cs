/*
 * Stores an account ID and name and, when pressed, broadcasts them to open a player report.
 */
using UnityEngine;

public class ButtonReportPlayer : MonoBehaviour
{
	protected long m_AccountID = -1;
	protected string m_AccountName = string.Empty;


	//-------------------------------------------------------------------------
	public void SetAccountInfo( long ID, string Name )
	{
		m_AccountID = ID;
		m_AccountName = Name;
	}

	
	//-------------------------------------------------------------------------
	void OnPressed()
	{
		// The -1 default means no account was set, so the press does nothing; an ID of 0 is still
		// reported.
		if ( m_AccountID >= 0 )
		{
			Messenger<string, long>.BroadcastToAllListeners( "OpenPlayerReport", ref m_AccountName, ref m_AccountID );
		}
	}
}
