/*
 * Shows the countdown that TutorialPopup broadcasts on this object's SpriteText, whichever
 * sequence ID sent it.
 */
using UnityEngine;

[RequireComponent( typeof( SpriteText ) )] 
public class TutorialTimerUpdate : MonoBehaviour 
{
	private SpriteText m_TimerText;

	void Awake()
	{
		m_TimerText = GetComponent< SpriteText >();
	}
	
	void OnEnable()
	{
		Messenger< string, float >.AddListener( gameObject, MsgKeys.MissionTimerUpdate, BroadcatSequenceUpdate );
	}

	void OnDisable()
	{
		Messenger< string, float >.RemoveListener ( gameObject, MsgKeys.MissionTimerUpdate, BroadcatSequenceUpdate );
	}	
	
	/// <summary>
	/// Shows ":" plus the seconds rounded to two digits, so 7.6 gives ":08"; 0.1 or less shows "!".
	/// The text is assigned only when it changes.
	/// </summary>
	private void BroadcatSequenceUpdate( ref string SequenceID, ref float TimeLeft )
	{
		if ( null != m_TimerText )
		{
			string timerText = "!";
			if (  TimeLeft > 0.1f )
			{
				timerText = string.Format(":{0:00}", TimeLeft );
			}
			
			if( m_TimerText.Text != timerText )
			{
				m_TimerText.Text = timerText;
			}
		}
	}
}
