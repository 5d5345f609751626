/*
 * Chooses which ship prefab a vignette should display. The first GetPrefab call builds and caches
 * the list of ships flagged canBeVignette, either from visible options of type "ship" or by index
 * over all ships, and later calls reuse that list. When m_CheckForLatest is set, a count stored in
 * PlayerPrefs that differs from the list size returns the first or last ship. Otherwise the list
 * is walked in order or at random, skipping prefabs already handed out when duplicates are
 * prevented.
 */
using UnityEngine;

public class VignetteDragonSelector : MonoBehaviour
{
	public bool m_UseOptions = true;
	public bool m_SelectAtRandom;
	public bool m_PreventDuplicates;
	public bool m_CheckForLatest;
	
	/// <summary>
	/// Every prefab returned by the walk at the end of GetPrefab is recorded, so with
	/// m_PreventDuplicates each prefab is handed out once per selector.
	/// </summary>
	protected System.Collections.Generic.HashSet<GameObject> m_PrefabsUsed = new System.Collections.Generic.HashSet<GameObject>();
	/// <summary>
	/// Stays null when options are null or the ship count is zero, so the next call tries to build
	/// it again.
	/// </summary>
	protected System.Collections.Generic.List<GameObject> m_AvailableObjects = null;
	
	public GameObject GetPrefab()
	{
		if (null == m_AvailableObjects)
		{
			if (m_UseOptions)
			{
				string shipType = "ship";
				System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option> options = null;
				Messenger<string, System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref shipType, ref options);
				if (null == options)
					return null;
				
				m_AvailableObjects = new System.Collections.Generic.List<GameObject>();
				foreach (QuavaVoAPIModels.Option option in options.Values)
				{
					if (!option.Visible)
						continue;
					
					Ship ship = null;
					Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref option.OptionID, ref ship);
					if (null == ship || !ship.canBeVignette)
						continue;
					
					m_AvailableObjects.Add(ship.gameObject);
				}
			}
			else
			{
				int shipCount = 0;
				Messenger<int>.BroadcastToAllListeners(MsgKeys.GetShipCount, ref shipCount);
				if (shipCount == 0)
					return null;
				
				m_AvailableObjects = new System.Collections.Generic.List<GameObject>();
				for (int i = 0; i < shipCount; ++i)
				{
					int shipIndex = i;
					Ship ship = null;
					Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref shipIndex, ref ship);
					if (null == ship || !ship.canBeVignette)
						continue;

					m_AvailableObjects.Add(ship.gameObject);
				}
			}
		} // end if not filled in availableShips
		
		// first check if 'latest' is selected
		if (m_CheckForLatest)
		{
			string latestKey = "VignetteDragonLatest";
			// A missing key or a stored count larger than the list resets the count and returns
			// the first ship; for example, stored 12 with 10 available stores 10 and returns index
			// 0.
			if (!PlayerPrefs.HasKey(latestKey) || PlayerPrefs.GetInt(latestKey) > m_AvailableObjects.Count)
			{
				PlayerPrefs.SetInt(latestKey, m_AvailableObjects.Count);
				return (m_AvailableObjects.Count > 0 ? m_AvailableObjects[0] : null);
			}
			
			// A stored count smaller than the list returns the last entry: stored 8 with 10
			// available stores 10 and returns index 9. An equal count falls through to the normal
			// pick.
			if (PlayerPrefs.GetInt(latestKey) < m_AvailableObjects.Count)
			{
				PlayerPrefs.SetInt(latestKey, m_AvailableObjects.Count);
				return (m_AvailableObjects.Count > 0 ? m_AvailableObjects[m_AvailableObjects.Count-1] : null);
			}
		}
		
		// need to choose a random prefab
		System.Collections.Generic.List<int> optionIndices = new System.Collections.Generic.List<int>();
		for (int i = 0; i < m_AvailableObjects.Count; ++i)
			optionIndices.Add(i);
			
		while (optionIndices.Count > 0)
		{
			// Without random selection, index 0 of the remaining candidates is tried on each pass,
			// which gives list order.
			int optionIndexIndex = (m_SelectAtRandom ? UnityEngine.Random.Range(0, optionIndices.Count) : 0);
			int index = optionIndices[optionIndexIndex];
			GameObject prefab = m_AvailableObjects[index];
			if (null != prefab && (!m_PreventDuplicates || !m_PrefabsUsed.Contains(prefab)))
			{
				m_PrefabsUsed.Add(prefab);
				return prefab;
			}
			
			// A rejected candidate is removed, so the loop ends after at most one try per entry
			// and null is returned when none qualify.
			optionIndices.RemoveAt(optionIndexIndex);
		}
		
		return null;
		
	} // end GetPrefab
}
