/*
 * Shows the title of the zone given by the most recent ZoneVoted message in a SpriteText label.
 */
using UnityEngine;

public class PanelZoneSelect : MonoBehaviour {
		
	protected int m_VotedZone=-1;
	public SpriteText m_PickedZone;
			
	public void OnEnable() {
		// On re-enable, this restores the last vote; before any vote arrives, it looks up ID -1.
		m_PickedZone.Text = Utilities.GetZoneTitleByID(m_VotedZone);
		Messenger<int>.AddListener(gameObject,"ZoneVoted",OnZoneVoted);
	}

	public void OnDisable() {
		Messenger<int>.RemoveListener(gameObject,"ZoneVoted",OnZoneVoted);
	}

	public void OnZoneVoted(ref int votedMap) {
		m_VotedZone = votedMap;
		m_PickedZone.Text = Utilities.GetZoneTitleByID(votedMap);
	}

}
