/*
 * Shows the surrender vote in a match. A start message sets the details text and shows the vote
 * buttons only when the local team started it; status messages update the three tallies; a finish
 * message hides the buttons, shows the outcome and removes the panel after 5 seconds. Local votes
 * are broadcast as SendConcedeVote.
 */
using UnityEngine;
 
public class PanelConcede : PanelUtility
{
	public bool _ActiveAtStart;
	public SpriteText _Details;
	public SpriteText _VotesFor;
	public SpriteText _VotesAgainst;
	public SpriteText _VotesUndecided;
	public GameObject[] _ObjectsVisibleWhenVoting;
	public GameObject[] _ObjectsVisibleWhenNotVoting;
	protected bool _IsActive;
 
	public override void OnEnable()
	{
		Messenger<bool>.AddListener(base.gameObject, "ConcedeInitiated", OnConcedeInitiated);
		Messenger<int, int, int>.AddListener(base.gameObject, "ConcedeStatus", OnConcedeStatus);
		Messenger<bool, bool>.AddListener(base.gameObject, "ConcedeFinish", OnConcedeFinish);
		base.OnEnable();
	}
 
	public override void OnDisable()
	{
		Messenger<bool>.RemoveListener(base.gameObject, "ConcedeInitiated", OnConcedeInitiated);
		Messenger<int, int, int>.RemoveListener(base.gameObject, "ConcedeStatus", OnConcedeStatus);
		Messenger<bool, bool>.RemoveListener(base.gameObject, "ConcedeFinish", OnConcedeFinish);
		base.OnDisable();
	}
 
	public override void Start()
	{
		// Set before base.Start, so SetActive compares against the starting state chosen for this
		// panel.
		_IsActive = _ActiveAtStart;
		base.Start();
	}
 
	public void OnVoteAccept()
	{
		bool container = true;
		Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref container);
		// The vote objects are hidden after a vote, so each round gets one vote from this panel.
		ShowVotingObjects(false);
	}
 
	public void OnVoteDeny()
	{
		bool container = false;
		Messenger<bool>.BroadcastToAllListeners("SendConcedeVote", ref container);
		ShowVotingObjects(false);
	}
 
	public void SetActive(bool active)
	{
		// Cancelling a pending RemovePanel stops a new vote that starts within 5 seconds of the
		// last result from being dismissed; BringIn and Dismiss run only when the state actually
		// changes.
		CancelInvoke("RemovePanel");
		if (_IsActive != active)
		{
			_IsActive = active;
			if (active)
			{
				m_MyUIPanel.BringIn();
			}
			else
			{
				m_MyUIPanel.Dismiss();
			}
		}
	}
 
	public void RemovePanel()
	{
		SetActive(false);
	}
 
	public void ShowVotingObjects(bool votingEnabled)
	{
		// The two groups get opposite flags, so one set shows while the other is hidden.
		foreach (GameObject nextObject in _ObjectsVisibleWhenVoting)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(nextObject, !votingEnabled);
		}
		foreach (GameObject nextObject2 in _ObjectsVisibleWhenNotVoting)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(nextObject2, votingEnabled);
		}
	}
 
	public void OnConcedeInitiated(ref bool isLocalTeam)
	{
		string newText = (!isLocalTeam) ? "Enemy Team started a vote to Surrender" : "Your Team started a vote to Surrender";
		Utilities.UpdateTextOnParentAndChildren(_Details, newText, false);
		// When the enemy team starts a vote, only the non-voting objects show; the local team gets
		// the vote buttons.
		ShowVotingObjects(isLocalTeam);
		SetActive(true);
	}
 
	public void OnConcedeStatus(ref int votesFor, ref int votesAgainst, ref int undecided)
	{
		Utilities.UpdateTextOnParentAndChildren(_VotesFor, votesFor.ToString(), false);
		Utilities.UpdateTextOnParentAndChildren(_VotesAgainst, votesAgainst.ToString(), false);
		Utilities.UpdateTextOnParentAndChildren(_VotesUndecided, undecided.ToString(), false);
	}
 
	public void OnConcedeFinish(ref bool isLocalTeam, ref bool concedePassed)
	{
		ShowVotingObjects(false);
		// A passed vote means defeat for the local team and victory otherwise; a failed vote means
		// the game goes on.
		string newText = (!concedePassed) ? "The vote failed. Game on!" : ((!isLocalTeam) ? "The vote passed. Victory is yours!" : "The vote passed. Defeat imminent...");
		Utilities.UpdateTextOnParentAndChildren(_Details, newText, false);
		Invoke("RemovePanel", 5f);
	}
}
