/*
 * Tracks a user's in-progress forge finish times and calls m_UpdateCallback with m_Client once for
 * each time still in the future. InitFromInProgress cancels every pending call before scheduling,
 * so each call replaces the previous schedule.
 */
using UnityEngine;
using System;

public class ForgeLobbyUpdater : MonoBehaviour
{
	public uLink.NetworkPeer m_Client;
	public delegate void UpdateCallbackDelegate(uLink.NetworkPeer uid);
	public UpdateCallbackDelegate m_UpdateCallback;
	
	protected ForgeDefinition.InProgressValues m_InProgressValues;
	
	public void InitFromInProgress(ForgeDefinition.InProgressValues inProgress)
	{
		CancelInvoke();
		
		m_InProgressValues = inProgress;
		if (null == inProgress || inProgress.Count <= 0)
		{
			return;
		}
		
		var curTime = DateTime.UtcNow;
		foreach (var kvp in inProgress)
		{
			var upgradeList = kvp.Value;
			for (int iUpgrade = 0; iUpgrade < upgradeList.Count; ++iUpgrade)
			{
				var upgradeEntryFinished = upgradeList[iUpgrade];
				if (upgradeEntryFinished > curTime)
				{
					// There is one Invoke per future entry, so three pending upgrades produce
					// three callbacks; past entries are skipped.
					Invoke("RefreshUser", (float)((upgradeEntryFinished - curTime).TotalSeconds));
				}
			}
		}
	}
	
	public bool HasUpdateInProgress()
	{
		return null != m_InProgressValues && m_InProgressValues.Count > 0;
	}
	
	/// <summary>
	/// Returns true if any option key other than the given one is present, even when all of its
	/// times have passed.
	/// </summary>
	public bool HasUpdateInProgress(int excludingThisOption)
	{
		if (null != m_InProgressValues)
		{
			foreach (int optionId in m_InProgressValues.Keys)
			{
				if (optionId != excludingThisOption)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	private void RefreshUser()
	{
		if (null != m_UpdateCallback)
		{
			m_UpdateCallback(m_Client);
		}
	}
}
