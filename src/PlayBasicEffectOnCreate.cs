/*
 * Plays the assigned effect once on its own GameObject at Start; an unassigned effect is skipped.
 */
using UnityEngine;

public class PlayBasicEffectonCreate : MonoBehaviour
{
	public BasicEffect m_BasicEffect;

	public void Start()
	{
		if( m_BasicEffect != null )
		{
			BasicEffect.PlayEffect( this.gameObject, m_BasicEffect, null, false, -2, false, null, null );
		}
	}
}
