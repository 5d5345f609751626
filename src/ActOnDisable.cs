/*
 * Base component that runs OnDisableAction when its object is disabled. It skips the action if the
 * disable comes before the deferred Activate call, during application quit, during level loading,
 * or after a "PrepareForSilentDeath" message. m_Enabled makes repeated enable or disable callbacks
 * do nothing.
 */
using UnityEngine;
using uLink;

public class ActOnDisable : uLink.MonoBehaviour
{
	/// <summary>
	/// Static, so a single quit notification suppresses the action on every instance.
	/// </summary>
	public static bool		m_IsApplicationQuitting	=	false;
	
	protected bool			m_Enabled				=	false;
	protected bool			m_SuppressAction		=	true;		// So that we don't act on initial activation


	#region MonoBehavior methods
	public virtual void Awake()
	{
		m_Enabled = false;
	}

	public virtual void OnEnable()
	{
		if(false == m_Enabled)
		{
			m_SuppressAction	=	true;
			m_Enabled			=	true;
			Messenger.AddListener(	gameObject, "PrepareForSilentDeath", OnPrepareForSilentDeath_MessageHandler);
			// Suppression is lifted later, not during this call, so a disable that closely follows
			// activation does not act.
			Invoke("Activate", 0f);
            
		}
	}
    
	public virtual void OnDisable()
	{
		if(true == m_Enabled)
		{
			m_Enabled			=	false;
			CancelInvoke("Activate");
			if( !m_IsApplicationQuitting &&
                !m_SuppressAction        &&
                !LoadLevelUtility.isLoadingLevel)
			{
              OnDisableAction();      
			}

			Messenger.RemoveListener(	gameObject, "PrepareForSilentDeath", OnPrepareForSilentDeath_MessageHandler);            
		}
	}
	private void Activate()
	{
		m_SuppressAction	=	false;
	}
	
	public void OnApplicationQuit()
	{
		m_IsApplicationQuitting =	true;
	}
                                
	protected void OnPrepareForSilentDeath_MessageHandler()
	{
        OnPrepareForSilentDeath();
	}
    
    public virtual void OnPrepareForSilentDeath()
    {
		// Cancelling Activate keeps suppression in place for the coming disable.
		CancelInvoke("Activate");
		m_SuppressAction	=	true;    
    }
	#endregion // MonoBehavior methods


	#region Abstract methods
	protected virtual void OnDisableAction()
	{
	}
	#endregion // Abstract methods
}
