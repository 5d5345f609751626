/*
 * Drives one radio button in the global map vote, bound to the map at position m_VoteIndex in each
 * vote broadcast. Vote information shows or hides the button, sets its map name and fills its
 * progress bar with its share of the votes. A selection event checks the button whose map matches,
 * and pressing it broadcasts its map ID as a vote.
 */
using ENDGames.Localization;
using UnityEngine;
using ENDGames;

[RequireComponent(typeof(UIRadioBtn))]
public class PanelGlobalMapVoteButton : MonoBehaviour
{
    public int m_VoteIndex;
    public UIProgressBar m_VoteProgress;
    public SpriteText m_MapName;
    
    protected UIRadioBtn m_MyButton;
    
    /// <summary>
    /// -1 while no map is bound, including when the button is hidden.
    /// </summary>
    protected int m_MyMapID = -1;
    protected int m_TotalVoters = 0;
    
    
    /// <summary>
    /// The radio button calls OnBtnPress by name, so renaming that method stops presses from
    /// reaching it.
    /// </summary>
    private void Awake()
    {
        m_MyButton = GetComponent<UIRadioBtn>();
        if (null != m_MyButton)
        {
            m_MyButton.scriptWithMethodToInvoke = this;
            m_MyButton.methodToInvoke = "OnBtnPress";
        }
    }
    
    private void OnEnable()
    {
        // Listen for number of players currently in lobby (for vote purposes).
        Messenger<int, int, int, int, int>.AddListener(gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated);
        
        Messenger<int, int[], int[], float>.AddListener(gameObject, 
                                                        "GlobalMapVoteInformation", 
                                                        OnGlobalMapVoteInformation);
        Messenger<int>.AddListener(gameObject, 
                                   "GlobalMapVoteCurrentSelection", 
                                   OnGlobalMapVoteCurrentSelection);
    }

    private void OnDisable()
    {
        Messenger<int, int, int, int, int>.RemoveListener(gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated);
        Messenger<int, int[], int[], float>.RemoveListener(gameObject, 
                                                           "GlobalMapVoteInformation", 
                                                           OnGlobalMapVoteInformation);
        Messenger<int>.RemoveListener(gameObject, 
                                      "GlobalMapVoteCurrentSelection", 
                                      OnGlobalMapVoteCurrentSelection);
    }
    
    /// <summary>
    /// Adds idle, queued, in-room and solo players; players in matches are left out.
    /// </summary>
    private void OnNumInLobbyUpdated(ref int numIdle, ref int numQueued, ref int numInRooms, ref int numInMatches, ref int numInSolo)
    {
        m_TotalVoters = numIdle + numQueued + numInRooms + numInSolo;
    }
    
    /// <summary>
    /// A button whose index is past the map list is hidden and unbound. Otherwise progress is this
    /// map's votes over the total of all votes: votes of 2, 5 and 3 give 5/10 = 0.5 for index 1.
    /// Max with 1 keeps the divisor above zero, so all-zero votes give 0. Name and progress change
    /// only when the option lookup succeeds.
    /// </summary>
    private void OnGlobalMapVoteInformation(ref int currentMap, ref int[] mapsToVoteOn, ref int[] currentVotes, ref float timeRemaining)
    {
        if (m_VoteIndex >= mapsToVoteOn.Length)
        {
            Utilities.HideAllRecursively(gameObject, true);
            m_MyMapID = -1;
        }
        else
        {
            Utilities.HideAllRecursively(gameObject, false);
            m_MyMapID = mapsToVoteOn[m_VoteIndex];
            int currentVote = currentVotes[m_VoteIndex];
            int totalVotes = 0;
            
            for (int i = 0; i < currentVotes.Length; i++)
            {
                totalVotes += currentVotes[i];
            }

            int numVoters = Mathf.Max(currentVote, totalVotes, 1);

            QuavaVoAPIModels.Option mapOption;
            if (EndGamesAPIUtilities.GetOption(m_MyMapID, out mapOption, ENDGames.Localization.Locale.xx))
            {
                if (null != m_MapName && m_MapName.Text != mapOption.Name)
                    m_MapName.Text = mapOption.Name;

                if (null != m_VoteProgress)
                    m_VoteProgress.Value = (float)currentVote / (float)numVoters;
            }
        }
    }
    
    /// <summary>
    /// The button is checked exactly when the selected map is its own; a hidden button holds -1.
    /// </summary>
    private void OnGlobalMapVoteCurrentSelection(ref int selectedMap)
    {
        if (null != m_MyButton)
            m_MyButton.Value = selectedMap == m_MyMapID;
    }
    
    /// <summary>
    /// Sends the bound map ID by reference; an unbound button sends -1.
    /// </summary>
    private void OnBtnPress()
    {
        Messenger<int>.BroadcastToAllListeners("SendGlobalMapVote", ref m_MyMapID);
    }
}
