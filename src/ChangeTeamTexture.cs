/*
 * While enabled, swaps the renderer's main texture between two team textures whenever a
 * ChangeTeamTexture message arrives.
 */
using UnityEngine;

public class ChangeTeamTexture : MonoBehaviour
{
	public Texture m_Team0Texture;
	public Texture m_Team1Texture;

	public virtual void OnEnable()  
	{
		Messenger<int >.AddListener( gameObject, MsgKeys.ChangeTeamTexture, OnChangeTeamTexture );
	}

	public virtual void OnDisable()
	{
		Messenger<int >.RemoveListener( gameObject, MsgKeys.ChangeTeamTexture, OnChangeTeamTexture );
	}

	private void OnChangeTeamTexture( ref int Team )
	{
		// Team 0 uses the first texture, and any other value, including -1, uses the second; if
		// the chosen texture is unassigned, the current one stays.
		if( Team == 0 )
		{
        if (null != m_Team0Texture)
        {
            GetComponent<Renderer>().material.SetTexture("_MainTex", m_Team0Texture);
        }
		}
		else
		{
        if (null != m_Team1Texture)
        {
            GetComponent<Renderer>().material.SetTexture("_MainTex", m_Team1Texture);
        }
		}
	}

}
