/*
 * Removes its own GameObject at Awake when the current platform matches a configured list, or,
 * with inversion, when it does not match; removal either deactivates the object tree or destroys
 * it.
 */
using UnityEngine;

public class PlatformExcluder : MonoBehaviour
{
	public PlatformExtraInfo.Platform[] m_ExcludeFromPlatforms = null;
	public bool m_ExcludeAllStandaloneClients = false;
	public bool m_ObeyTestModeOverride = true;
	public bool m_InvertExclusion = false;
	public bool m_DisableInsteadofDelete = false;
	public bool m_OverrideIfAdmin = false;

	private PlatformExtraInfo.Platform m_Current = PlatformExtraInfo.Platform.UNKNOWN;

	public void Awake()
	{
		if( GlobalSettings.IsDev && m_OverrideIfAdmin )
			return;

		// With a null list nothing is removed, even when m_ExcludeAllStandaloneClients is set.
		if( m_ExcludeFromPlatforms != null )
		{
			m_Current = PlatformExtraInfo.GetPlatform( m_ObeyTestModeOverride );
			if( m_InvertExclusion )
			{
				Include();
			}
			else
			{
				Exclude();
			}
		}
	}

	private void Exclude()
	{
		if( DoesPlatformMatch() )
		{
			RemoveObject();
		}
	}

	private void Include()
	{
		// With an empty list and the standalone flag off nothing matches, so inverted mode always
		// removes the object.
		if( !DoesPlatformMatch() )
		{
			RemoveObject();
		}
	}

	private bool DoesPlatformMatch()
	{
		if( m_ExcludeAllStandaloneClients && PlatformExtraInfo.IsStandaloneClient() )
			return true;
		
		for( int i = 0, max = m_ExcludeFromPlatforms.Length; i < max; i++ )
		{
			if( m_ExcludeFromPlatforms[i] == m_Current )
			{
				return true;
			}
		}
		return false;
	}

	private void RemoveObject()
	{
		if( m_DisableInsteadofDelete )
		{
			gameObject.SetActiveRecursively( false );
		}
		else
		{
			Destroy( gameObject );
		}
	}
}
