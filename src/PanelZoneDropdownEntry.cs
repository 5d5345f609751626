/*
 * A toggle button for one zone in a zone list. When online, a tap adds the zone to or removes it
 * from the map preferences in GlobalSettings, and then tells every entry to refresh. When offline,
 * a tap only broadcasts the zone ID. SetZoneID must be called first, because while m_ZoneID is -1
 * an online tap does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelZoneDropdownEntry : PanelUtility {
	
	protected int m_ZoneID=-1;
	private UIStateToggleBtn toggleBtn;

	public override void OnEnable() {
		Messenger.AddListener(gameObject,"MapPrefsChanged",new Callback(OnMapPrefsChanged));
		Messenger.AddListener(gameObject,"UpdateMapPrefsItems",new Callback(OnUpdateMapPrefsItems));
	}
	
	public override void OnDisable() {
		Messenger.RemoveListener(gameObject,"MapPrefsChanged",new Callback(OnMapPrefsChanged));
		Messenger.RemoveListener(gameObject,"UpdateMapPrefsItems",new Callback(OnUpdateMapPrefsItems));
	}
	
	public override void Start () {
		base.Start();
	}

	public void SetZoneID(int zoneID) {
		m_ZoneID=zoneID;

		if (toggleBtn==null)
			toggleBtn = GetComponent<UIStateToggleBtn>();

		if (toggleBtn!=null) {
			toggleBtn.SetToggleState(1);
			toggleBtn.AddInputDelegate(HandleMouseInput);
		}
	}

	void HandleMouseInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && toggleBtn!=null)
			OnSelect(toggleBtn);
	}

	private void OnSelect(IUIObject obj)
	{
		if (OfflineManager.IsOfflineMode()==false && obj==toggleBtn && m_ZoneID!=-1) {
			List<int> prefsZones = GlobalSettings.GetMapPreferences();
			// StateNum 0 removes the zone and StateNum 1 adds it, which leaves the list without
			// duplicates.
			if (toggleBtn.StateNum==0) {
				// Count>1 keeps at least one preferred zone. For example, with the preferences
				// [5], tapping zone 5 leaves the list as [5].
				if (prefsZones.Contains(m_ZoneID) && prefsZones.Count>1) {
						prefsZones.Remove(m_ZoneID);
				}
			} else if(toggleBtn.StateNum==1) {
				if (!prefsZones.Contains(m_ZoneID))
					prefsZones.Add(m_ZoneID);
			}

			GlobalSettings.SetMapPreferences(prefsZones);
			// Every listening entry receives this and updates its collider, since the number of
			// preferences may have changed.
			Messenger.BroadcastToAllListeners("MapPrefsChanged");
		}
		else if (OfflineManager.IsOfflineMode()==true) {

			// Offline taps never write the preferences, and only state 1 counts as a selection.
			if (toggleBtn.StateNum == 1)
                Messenger<int>.BroadcastToAllListeners("SinglePlayerMapSelected",ref m_ZoneID);

			Messenger<int>.BroadcastToAllListeners("UpdateSelectionStages",ref m_ZoneID);
		}
	}

	void OnMapPrefsChanged() {
		UpdateToggleButton(false);
	}

	void OnUpdateMapPrefsItems() {
		UpdateToggleButton(true);
	}

	void UpdateToggleButton(bool setToggleState) {
		if (toggleBtn==null)
			toggleBtn = GetComponent<UIStateToggleBtn>();

		if (toggleBtn==null)
			return;

		bool isOfflineMode = OfflineManager.IsOfflineMode();

		List<int> prefsZones = GlobalSettings.GetMapPreferences();
		
		// When offline, enabled is always false, so the toggle is set to state 1 and the collider
		// stays on.
		bool enabled = prefsZones.Contains(m_ZoneID) && isOfflineMode==false;

		if (setToggleState)
            toggleBtn.SetToggleState(enabled ? 0 : 1);
			
		BoxCollider collider = toggleBtn.GetComponent<BoxCollider>();
		if (collider!=null) {
			// Turns off the collider of the only remaining preferred zone, so the tap rule in
			// OnSelect and the UI agree that the last zone can't be cleared.
			if (enabled && prefsZones.Count<=1) {
				collider.enabled = false;
			} else {
				collider.enabled = true;
			}
		}
	}
}
