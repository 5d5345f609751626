/*
 * A MonoBehaviour base for items backed by an option. AttemptToUse asks EndGamesAPIUtilities
 * whether m_OptionID is held and passes any extra condition, and on failure broadcasts
 * m_UseFailMessage. On success it spends one unit if the option is repeatable, plays
 * m_UseBasicEffect and broadcasts m_UseMessage. The lifecycle methods are empty virtuals that
 * subclasses can override.
 */
using UnityEngine;
using ENDGames.Localization;

public class EndGamesAPIUsuableItem : MonoBehaviour
{
    /// <summary>
    /// At -1, GetOption skips the lookup, so an unset item fails every use attempt and sends the
    /// fail message.
    /// </summary>
    public int m_OptionID = -1;
    public int m_ParentOptionID;

    /// <summary>
    /// Broadcast with a bool by ref to veto use; an empty string skips that check.
    /// </summary>
    public string m_UseConditionCheckMessage;

    public string m_UseMessage;
    public bool m_SendOptionIDWithUseMessage;

    public string m_UseFailMessage;
    public bool m_SendOptionIDWithUseFailMessage;

    public BasicEffect m_UseBasicEffect;

    // Use this for initialization
    public virtual void Awake()
    {

    }

    public virtual void Start()
    {
        
    }

    public virtual void OnEnable()
    {
        
    }

    public virtual void OnDisable()
    {
        
    }

    // Update is called once per frame
    public virtual void Update ()
    {
	
	}

    protected virtual bool AttemptToUse()
    {
        QuavaVoAPIModels.Option use;
        if (!EndGamesAPIUtilities.GetCanUseOption(m_OptionID, m_UseConditionCheckMessage, out use))
        {
            if (m_SendOptionIDWithUseFailMessage)
            {
                int tempOptionID = m_OptionID;
                // A local copy is passed because the broadcast takes a ref, so listeners can
                // change it without touching m_OptionID.
                Messenger<int>.BroadcastToAllListeners(m_UseFailMessage, ref tempOptionID);
            }
            else
            {
                Messenger.BroadcastToAllListeners(m_UseFailMessage);
            }
            return false;
        }

        // The count is decremented and then saved, in that order, and only for repeatable options.
        if (use.IsRepeatable)
        {
            EndGamesAPIUtilities.DecrementOptionCount(m_OptionID);
            EndGamesAPIUtilities.SaveOptions();
        }

        BasicEffect.PlayEffect(this.gameObject, m_UseBasicEffect);

        if (m_UseMessage != string.Empty)
        {
            if (m_SendOptionIDWithUseMessage)
            {
                int tempOptionID = m_OptionID;
                Messenger<int>.BroadcastToAllListeners(m_UseMessage, ref tempOptionID);
            }
            else
            {
                Messenger.BroadcastToAllListeners(m_UseMessage);
            }
        }
        return true;
    }
}
