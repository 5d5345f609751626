/*
 * Sets a renderer's material, tint and sprite colors from a team index, which is either absolute
 * or relative to the local player's team. It gets the local team through a GetLocalTeam broadcast
 * and the team from m_GetTeamFromObject's GetTeam. While enabled, it listens for SetLocalTeam and
 * SetCapturingTeam. Awake saves the inspector state so PoolAwake can restore it for a reused
 * pooled object and schedule Start again.
 */
using UnityEngine;

public class ChangeMaterialByTeam : MonoBehaviour
{
	public int   m_TeamID = -1;
    public GameObject m_GetTeamFromObject;
    /// <summary>
    /// Indexed by the computed display index; in relative mode entry 0 is the local player's team
    /// and entry 1 the other team.
    /// </summary>
    public Material[] m_Materials = new Material[2];
    public bool m_TeamIsRelative = false;
    public Color[] m_TintColors = new Color[0];
    public Color[] m_SpriteColors = new Color[0];

    protected int m_LocalTeamID = -1;
    protected bool m_EnabledAtAwake = true;

    // pool recycling needs
    protected int m_OriginalTeamID = -1;
    protected GameObject m_OriginalTeamObject = null;

    public void Awake()
    {
        m_EnabledAtAwake = enabled;
        m_OriginalTeamID = m_TeamID;
        m_OriginalTeamObject = m_GetTeamFromObject;
    }

    /// <summary>
    /// Restores the saved team, source object and enabled state, and clears the local team so the
    /// next update queries it again.
    /// </summary>
    public void PoolAwake()
    {
        m_TeamID = m_OriginalTeamID;
        m_LocalTeamID = -1;
        m_GetTeamFromObject = m_OriginalTeamObject;

        if( enabled != m_EnabledAtAwake )
        {
            enabled = m_EnabledAtAwake;
        }

        if (enabled)
        {
            Invoke("Start", 0.0f);
        }
    }

	public void OnEnable()
    {
        // Queries again only when the local team is unknown or there is a source object whose team
        // is still unknown.
        if (m_LocalTeamID == -1 || (null != m_GetTeamFromObject && m_TeamID == -1))
        {
            InitialUpdate();
        }
        Messenger<int>.AddListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
        Messenger<int>.AddListener(gameObject, MsgKeys.SetCapturingTeam, OnSetTeam);
	}

	public void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetLocalTeam, OnSetLocalTeam);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetCapturingTeam, OnSetTeam);
        // Also cancels a pending Start scheduled by PoolAwake.
        CancelInvoke();
	}

    public void SetObjectToMonitor(GameObject objToMonitor)
    {
        m_GetTeamFromObject = objToMonitor;
        InitialUpdate();
    }

    private void Start()
    {
        if (m_LocalTeamID == -1 || (null != m_GetTeamFromObject && m_TeamID == -1))
        {
            InitialUpdate();
        }
    }

    private void InitialUpdate()
    {
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);

        if (null != m_GetTeamFromObject)
        {            
            Messenger<int>.Broadcast(m_GetTeamFromObject, "GetTeam", ref m_TeamID, true);
        }

        UpdateDisplay();
    }

    private void OnSetTeam(ref int Team)
    {
        if (m_TeamID != Team)
        {
            m_TeamID = Team;
            UpdateDisplay();
        }
    }

    private void OnSetLocalTeam(ref int LocalTeam)
    {
        if (m_LocalTeamID != LocalTeam)
        {
            m_LocalTeamID = LocalTeam;

            // A local team change matters only for relative display.
            if ( m_TeamIsRelative )
            {
                UpdateDisplay();
            }
        }
    }

    private void OnPlayBasicEffectVisual()
    {
        InitialUpdate();
    }

    private void UpdateDisplay()
    {
        // Relative display waits until the local team is known.
        if (null == GetComponent<Renderer>() || ( m_TeamIsRelative && m_LocalTeamID == -1 ) )
        {
            return;
        }

        // Relative mode: team 0 seen by local team 0 gives 0, team 1 seen by local team 0 gives 1,
        // and team 1 seen by local team 1 gives 0. Absolute mode uses the team ID directly.
        int index = ( m_TeamIsRelative ) ? ( (m_TeamID == 0) ? m_LocalTeamID : (m_LocalTeamID==0) ? 1:0 ) : m_TeamID;
        // An unknown team (-1) leaves the renderer as it is.
        if (index < 0)
        {
            return;
        }

        if (m_Materials.Length > index && null != m_Materials[index])
        {
            GetComponent<Renderer>().material = m_Materials[index];
        }

        // The same tint entry is written to both shader color properties.
        if (m_TintColors.Length > index)
        {
            GetComponent<Renderer>().material.SetColor( "_TintColor", m_TintColors[index] );
            GetComponent<Renderer>().material.SetColor( "_MainColor", m_TintColors[index] );
        }

        if (m_SpriteColors.Length > index)
        {
            SpriteText sprText = GetComponent<SpriteText>();
            if ( null != sprText )
            {
                sprText.Color = m_SpriteColors[index];
            }

            AutoSpriteBase sprBase = GetComponent<AutoSpriteBase>();
            if ( null != sprBase )
            {
                sprBase.Color = m_SpriteColors[index];
            }
            
        }
    }

}
