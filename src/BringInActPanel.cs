/*
 * Each method broadcasts m_ActNumber to all listeners under one of three panel messages, for the
 * act details, intro or stages panel; BringIn and BringInDetails send the same message.
 */
using UnityEngine;

public class BringInActPanel : MonoBehaviour
{
	/// <summary>
	/// Act number passed by ref with every broadcast.
	/// </summary>
	public int m_ActNumber;


	//------------------------------------------------------------------------
	void BringIn()
	{
		Messenger<int>.BroadcastToAllListeners( "BringInActDetailsPanel", ref m_ActNumber );
	}


	//-------------------------------------------------------------------------
	void BringInDetails()
	{
		Messenger<int>.BroadcastToAllListeners( "BringInActDetailsPanel", ref m_ActNumber );
	}


	//-------------------------------------------------------------------------
	void BringInIntro()
	{
		Messenger<int>.BroadcastToAllListeners( "BringInActIntroPanel", ref m_ActNumber );
	}

	
	//-------------------------------------------------------------------------
	void BringInActStages()
	{
		Messenger<int>.BroadcastToAllListeners( "BringInActPanel", ref m_ActNumber );
	}
}
