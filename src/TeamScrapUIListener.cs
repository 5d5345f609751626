/*
 * Mirrors one team's scrap deposit progress in a progress bar. It plays a throttled effect when
 * the local player deposits for that team. It switches a set of event objects on once deposits
 * reach the threshold and off again if they fall below it. Updates for other teams are ignored.
 */
using UnityEngine;

public class TeamScrapUIListener : MonoBehaviour
{
	public int _team = -1;
	public GameObject[] _activeEventObjs = null;
	public BasicEffect _localPlayerDepositFX = null;

	protected UIProgressBar _progressBar = null;
	protected bool _activated = false;
	protected GameObject _effectOriginPoint = null;
	public float m_SpazTimerDelay = 0.5f;
	protected bool m_OkToPlayEffect = true;

	private void Awake()
	{
		_progressBar = GetComponent<UIProgressBar>();

		// The effect plays from this UI element: the origin sits at its parent's own position.
		_effectOriginPoint = new GameObject( "TeamScrapUIListenerFXObj" );
		_effectOriginPoint.transform.parent = transform;
		_effectOriginPoint.transform.localPosition = Vector3.zero;
	}

	private void OnEnable()
	{
		// Each enable starts with the event objects hidden until an update reaches the threshold.
		ActivateEventObjs( false );

		Messenger< int, int, int, PlayerNode >.AddListener( gameObject, "TeamScrapDepositUpdate", OnTeamScrapDepositUpdate );
	}

	private void OnDisable()
	{
		Messenger< int, int, int, PlayerNode >.RemoveListener( gameObject, "TeamScrapDepositUpdate", OnTeamScrapDepositUpdate );
	}

	private void OnTeamScrapDepositUpdate( ref int Deposited, ref int EventThreshold, ref int Team, ref PlayerNode Player )
	{
		if( null != _progressBar && Team == _team )
		{
			// For example, 30 deposited against a threshold of 120 sets the bar to 0.25.
			_progressBar.Value = (float)Deposited / (float)EventThreshold;
		}

		if( null != Player && Player.m_IsMe && null != _localPlayerDepositFX && 
			Team == _team && m_OkToPlayEffect )
		{
			BasicEffect.PlayEffect( _effectOriginPoint, _localPlayerDepositFX, gameObject );
			// Further local deposits play no effect until OkToPlayAgain runs m_SpazTimerDelay
			// seconds later (0.5 by default).
			m_OkToPlayEffect = false;
			Invoke("OkToPlayAgain", m_SpazTimerDelay );
		}

		if( Deposited >= EventThreshold && Team == _team )
		{
			// The _activated guard keeps repeated updates at or over the threshold from
			// re-activating the objects.
			if( false == _activated )
			{	
				ActivateEventObjs( true );
			}
		}
		else if( _activated && Team == _team )
		{
			ActivateEventObjs( false );
		}
	}

	private void OkToPlayAgain()
	{
		m_OkToPlayEffect = true;
	}

	private void ActivateEventObjs( bool Active )
	{
		foreach( GameObject obj in _activeEventObjs )
		{
			obj.SetActive( Active );
		}

		_activated = Active;
	}
}
