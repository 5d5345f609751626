/*
 * Hides, shows or destroys its GameObject depending on whether a Titan Pass option exists and
 * whether the player holds an active subscription to it. The state is checked shortly after each
 * enable, and again when user options finish loading or when an update touches either Titan Pass
 * option. CheckState compares each result with the last applied one, so repeated events do
 * nothing, except on the forced check that follows enabling.
 */
using UnityEngine;

public class TitanPassExcluder : MonoBehaviour
{
    public enum ExcludeOption
    {
        IGNORE,
        HIDE_IF_PRESENT,
        SHOW_IF_PRESENT,
        HIDE_IF_MISSING,
        SHOW_IF_MISSING,
    }

    /// <summary>
    /// For this field and m_ActiveSubscription, only HIDE_IF_PRESENT and HIDE_IF_MISSING can
    /// exclude; IGNORE and the SHOW values never do.
    /// </summary>
    public ExcludeOption m_TitanPass;
    public ExcludeOption m_ActiveSubscription;
    public bool m_DeleteNotDisable = false;
    
    protected UIPanel m_MyPanel;
    /// <summary>
    /// Last applied exclusion result; it starts false, so a first non-forced check that also finds
    /// no exclusion does nothing.
    /// </summary>
    protected bool m_Hidden = false;
    /// <summary>
    /// Shared by all instances; the first DoesTitanPassExist call fills it and it is never
    /// refreshed afterwards.
    /// </summary>
    protected static bool? s_TitanPassExists = null;

    private void Awake()
    {
        m_MyPanel = GetComponent<UIPanel>();

        // Registered in Awake rather than OnEnable, so an object switched off by CheckState still
        // hears these messages and can turn itself back on.
        Messenger.AddListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    }

	private void OnDestroy() 
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserOptionsComplete", OnLoadUserOptions);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
	}

	private void OnEnable()
    {
        // Deferred with a zero delay instead of called directly, and forced, so the state is
        // applied even when it already matches m_Hidden.
        Invoke("CheckInitialState", 0f);
    }

    private void CheckInitialState()
    {
        CheckState(true);
    }

    private void OnLoadUserOptions()
    {
        CheckState(false);
    }

    private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList options)
    {
        for ( int i = 0; i < options.Updates.Count; i++ )
        {
            // Only an unlock change or a rising count triggers a recheck; if both listed options
            // change in one update, the second CheckState finds no change and returns early.
            if ( options.Updates[ i ].UnlockChanged || options.Updates[ i ].CountDelta > 0 )
            {
                if ( options.Updates[ i ].UserOption.OptionID == 5733 ||    // PAID Titan Pass
                     options.Updates[ i ].UserOption.OptionID == 5734 )     // PURCHASED Titan Pass
                {
                    CheckState(false);
                }
            }
        }
    }

    private void CheckState(bool force)
    {
        // check to see if I can de-activate this panel
        bool exclude = IsExcluded();

        // is the current state same as the new state? if so, kick out
        if ( exclude == m_Hidden && !force )
        {
            return;
        }

        // set state for next time
        m_Hidden = exclude;
        
        // hide or show panels, or set active state
        if ( null != m_MyPanel && gameObject.activeInHierarchy )
        {
            if ( exclude )
            {
                if ( m_DeleteNotDisable )
                {
                    Destroy(gameObject);
                }
                else
                {
                    m_MyPanel.Dismiss();
                }
            }
            else
            {
                m_MyPanel.BringIn();
            }
        }
        else
        {
            if ( m_DeleteNotDisable )
            {
                if ( exclude )
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                gameObject.SetActive(!exclude);
            }
        }
    }

    private bool IsExcluded()
    {
        // if there is a titan pass requirement...
        if ( m_TitanPass != ExcludeOption.IGNORE )
        {
            bool titanPassExists = DoesTitanPassExist();

            if ( titanPassExists && m_TitanPass == ExcludeOption.HIDE_IF_PRESENT )
            {
                return true;
            }
            else if ( !titanPassExists && m_TitanPass == ExcludeOption.HIDE_IF_MISSING )
            {
                return true;
            }
        }

        if ( m_ActiveSubscription != ExcludeOption.IGNORE )
        {
            bool titanPassActive = IsTitanPassActive();

            if ( titanPassActive && m_ActiveSubscription == ExcludeOption.HIDE_IF_PRESENT )
            {
                return true;
            }
            else if ( !titanPassActive && m_ActiveSubscription == ExcludeOption.HIDE_IF_MISSING )
            {
                return true;
            }
        }

        // titan pass checks passed. don't exclude
        return false;
    }

    public static bool DoesTitanPassExist()
    {
        // test to see if it exists, only test drameLor once
        if ( !s_TitanPassExists.HasValue )
        {
            s_TitanPassExists = EndGamesAPIUtilities.DoesOptionExist(5733);
        }

        return s_TitanPassExists.Value;
    }

    public static bool IsTitanPassActive()
    {
        // Unlike the existence check, this is queried on every call, with no caching.
        return EndGamesAPIUtilities.HasSubscription(5733);
    }
}
