/*
 * Shows lobby map voting in a scroll list, driven by messages sent to this object. A locked map ID
 * of -2 marks the voting phase: vote updates then redraw map names with counts beside a countdown
 * gauge. Any other ID shows only that map and hides the timer. Update runs the countdown locally,
 * and joining the lobby, or the lobby check at Start, resets everything to the voting-phase state.
 */
using UnityEngine;
using static QuavaVoAPIModels;

public class LobbyVoteStatusScrollList : MonoBehaviour
{
    /// <summary>
    /// Parallel arrays: m_NumVotes[i] is the count for map m_MapIDs[i]; both start empty, so a
    /// redraw before any status adds no rows.
    /// </summary>
    protected int[] m_MapIDs = new int[0];
    protected int[] m_NumVotes = new int[0];
    /// <summary>
    /// -2 means no map is locked yet, which is the voting phase; any other value is the locked
    /// map's ID.
    /// </summary>
    protected int m_VoteLockedMapID = -2;
	
	public LobbyVoteStatusContainer m_LobbyVoteContainerPrefab;
	public UIScrollList m_VoteScrollList;
	public SpriteText m_VoteStatusLabel;
	public SpriteText m_VoteLockedLabel;
    public UIGaugeTime m_MapVoteTimeRemaining;
    /// <summary>
    /// Local countdown, restarted by each time-remaining message and dropped when it elapses or the
    /// vote locks; null means no timer is shown.
    /// </summary>
    protected Timer m_MapVoteTimer = null;
	
	public void OnEnable()
    {
        Messenger<float>.AddListener(gameObject, "VoteTimeRemaining", OnVoteTimeRemaining);
		Messenger<int[], int[]>.AddListener(gameObject, "VotesStatus", OnVotesStatus);
        Messenger<int>.AddListener(gameObject, "VoteLocked", OnVoteLocked);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    public void OnDisable()
    {
        Messenger<float>.RemoveListener(gameObject, "VoteTimeRemaining", OnVoteTimeRemaining);
		Messenger<int[], int[]>.RemoveListener(gameObject, "VotesStatus", OnVotesStatus);
        Messenger<int>.RemoveListener(gameObject, "VoteLocked", OnVoteLocked);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    }

    /// <summary>
    /// Asks any listener whether we are already in the lobby and applies the answer as if the join
    /// message had arrived, so the display starts reset.
    /// </summary>
    public void Start()
    {
        bool isInLobbyRoom = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobbyRoom);
        OnJoinedLobbyRoom(ref isInLobbyRoom);
    }

    public void Update()
    {
        if (null != m_MapVoteTimer)
        {
            // Advances by frame time; once elapsed, the gauge is detached and the timer cleared,
            // so this block stops running.
            m_MapVoteTimer.Update(Time.deltaTime);

            if (m_MapVoteTimer.GetIsElapsed())
            {
                m_MapVoteTimer = null;
                if (null != m_MapVoteTimeRemaining)
                {
                    m_MapVoteTimeRemaining.SetTimer(null);
                }
            }

            if (null != m_MapVoteTimeRemaining)
            {
                m_MapVoteTimeRemaining.RefreshValueFromTimer();
            }
        }
    }
	
	private void OnVoteTimeRemaining(ref float timeRemaining)
    {
        // Replaces any earlier countdown; the gauge is attached only while voting is open, though
        // a later vote redraw also attaches it.
        m_MapVoteTimer = new Timer(timeRemaining, false);

        if (null != m_MapVoteTimeRemaining && m_VoteLockedMapID == -2)
        {
            m_MapVoteTimeRemaining.m_ShowText = true;
            m_MapVoteTimeRemaining.SetTimer(m_MapVoteTimer);
            m_MapVoteTimeRemaining.RefreshValueFromTimer();
            m_MapVoteTimeRemaining.Hide(false);
        }
    }
	
	private void OnVotesStatus(ref int[] mapIDs, ref int[] numVotes)
	{
		// Stored even while locked, so a later lock message carrying -2 can redraw these counts.
		m_MapIDs = mapIDs;
		m_NumVotes = numVotes;
		
		// Only display votes if we're in the voting phase.
		if (m_VoteLockedMapID == -2)
		{
			DisplayVoteStatus();
		}
	}
	
	private void DisplayVoteStatus()
	{
        m_VoteScrollList.ClearList(true);

        if (null != m_VoteStatusLabel)
        {
            m_VoteStatusLabel.Hide(false);
        }

        if (null != m_VoteLockedLabel)
        {
            m_VoteLockedLabel.Hide(true);
        }

        if (null != m_MapVoteTimeRemaining)
        {
            // Text shows only while a countdown exists; a null timer detaches the gauge.
            m_MapVoteTimeRemaining.m_ShowText = m_MapVoteTimer != null;
            m_MapVoteTimeRemaining.SetTimer(m_MapVoteTimer);
            m_MapVoteTimeRemaining.RefreshValueFromTimer();
            m_MapVoteTimeRemaining.Hide(false);
        }
		
		for (int i = 0; i < m_MapIDs.Length; i++)
        {
            LobbyVoteStatusContainer container = null;
			
            Option option;
            // IDs with no matching option are skipped, so there can be fewer rows than map IDs;
            // m_NumVotes must be at least as long as m_MapIDs. A map named Arena with 3 votes
            // reads Arena(3).
            if (EndGamesAPIUtilities.GetOption(m_MapIDs[i], out option))
            {
                container = Instantiate(m_LobbyVoteContainerPrefab) as LobbyVoteStatusContainer;
                string labelText = option.Name + "(" + m_NumVotes[i].ToString() + ")";
                if (container.m_VoteStatusText != null)
                {
                    container.m_VoteStatusText.Text = labelText;
                    container.FindOuterEdges();
                    m_VoteScrollList.AddItem(container);
                }
            }
        }
	}
	
	private void OnVoteLocked(ref int mapID)
	{
		m_VoteLockedMapID = mapID;
		
		if (m_VoteLockedMapID == -2)
		{
			DisplayVoteStatus();
		}
		else
		{
			DisplayVoteLocked();
		}
	}

    private void DisplayVoteLocked()
	{
        m_VoteScrollList.ClearList(true);

        if (null != m_VoteStatusLabel)
        {
            m_VoteStatusLabel.Hide(true);
        }

        if (null != m_VoteLockedLabel)
        {
            m_VoteLockedLabel.Hide(false);
        }

        if (null != m_MapVoteTimeRemaining)
        {
            m_MapVoteTimeRemaining.m_ShowText = false;
            m_MapVoteTimeRemaining.SetTimer(null);
            m_MapVoteTimeRemaining.Hide(true);
        }
        m_MapVoteTimer = null;
		
		Option option;
		// Shows the locked map's name without a count; an ID with no option leaves the list empty.
		if (EndGamesAPIUtilities.GetOption(m_VoteLockedMapID, out option))
		{
			LobbyVoteStatusContainer container = Instantiate(m_LobbyVoteContainerPrefab) as LobbyVoteStatusContainer;
			container.m_VoteStatusText.Text = option.Name;
			container.FindOuterEdges();
			m_VoteScrollList.AddItem(container);
		}
	}
	
	private void OnJoinedLobbyRoom(ref bool joinedRoom)
	{
        // The joinedRoom value is never read; every call clears the list, hides labels and gauge,
        // and forgets stored votes, the timer and any lock.
        m_VoteScrollList.ClearList(true);

        if (null != m_VoteStatusLabel)
        {
            m_VoteStatusLabel.Hide(true);
        }

        if (null != m_VoteLockedLabel)
        {
            m_VoteLockedLabel.Hide(true);
        }

        if (null != m_MapVoteTimeRemaining)
        {
            m_MapVoteTimeRemaining.m_ShowText = false;
            m_MapVoteTimeRemaining.SetTimer(null);
            m_MapVoteTimeRemaining.Hide(true);
        }
        m_MapVoteTimer = null;
		m_MapIDs = new int[0];
        m_NumVotes = new int[0];
        m_VoteLockedMapID = -2;
	}
}
