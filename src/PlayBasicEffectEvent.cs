/*
 * Plays an assigned effect on its GameObject when Play runs, unless a DisableBasicEffectEvents
 * message reached the object while it was enabled.
 */
using UnityEngine;

public class PlayBasicEffectEvent : MonoBehaviour
{
	public BasicEffect BasicEffectEvent;

	protected bool m_PlayEffects = true;

	private void OnEnable()
	{
		Messenger.AddListener( this.gameObject, "DisableBasicEffectEvents", OnDisableBasicEffectEvents );
	}

	private void OnDisable()
	{
		Messenger.RemoveListener( this.gameObject, "DisableBasicEffectEvents", OnDisableBasicEffectEvents );
	}

	private void OnDisableBasicEffectEvents()
	{
		// Nothing here sets the flag back, so effects stay off for this component's lifetime.
		m_PlayEffects = false;
	}

	private void Play()
	{
		if( ( m_PlayEffects ) &&
			( enabled ) && 
			( BasicEffectEvent != null ) )
		{
			BasicEffect.PlayEffect( gameObject, BasicEffectEvent, null, false, -2, false, null, null );
		}
	}
}
