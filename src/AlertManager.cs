/*
 * Receives alerts through the messenger, shows at most one at a time on the master panel and
 * queues the rest. When a shown alert's display timer elapses, FinishAlert dismisses the panel,
 * moves the alert to the recent list and pulls queued alerts until one actually shows. Recent
 * alerts live until their spaz timer runs out and are then destroyed. An incoming alert matching
 * the displayed, queued or recent ones, or any alert on a server, goes straight to the recent list
 * instead of being shown.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class AlertManager : MonoBehaviour
{
	public PanelAlerts 	masterPanel = null;

	/// <summary>
	/// Toggled by the "EnableAlerts" message; while false, alerts reaching the display step are
	/// destroyed instead of shown.
	/// </summary>
	protected bool		alertsEnabled = true;

	public Alert[] 		alertPrefabs 	= null;
	protected List<Alert>	pendingAlerts 	= new List<Alert>();
	protected Alert		currentDisplayedAlert = null;
	protected Timer		displayTimer 	= null;
	
	//SPAZZ RECENT ALERTS
	protected List<Alert>	recentAlerts 	= new List<Alert>();
	
	protected int localTeam = -1;
	
	private void OnEnable()
	{
		Messenger<Alert>.AddListener(gameObject, MsgKeys.Alert, OnAlert);
		Messenger<Alert.AlertType, Alert>.AddListener(gameObject, MsgKeys.GetAlertByType, OnGetAlertByType);
		Messenger<bool>.AddListener(gameObject, "EnableAlerts", OnEnableAlerts);
	}

	private void OnDisable()
	{
		Messenger<Alert>.RemoveListener(gameObject, MsgKeys.Alert, OnAlert);
		Messenger<Alert.AlertType, Alert>.RemoveListener(gameObject, MsgKeys.GetAlertByType, OnGetAlertByType);
		Messenger<bool>.RemoveListener(gameObject, "EnableAlerts", OnEnableAlerts);
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (null != displayTimer)
		{
			displayTimer.Update(Time.deltaTime);
			if (displayTimer.GetIsElapsed())
			{
				FinishAlert();
			}
		}
		
		if (recentAlerts.Count <= 0)
		{
			return;
		}
		
		// Alerts destroyed elsewhere compare equal to null through Unity's overloaded equality, so
		// they are dropped before their timers are touched.
		System.Predicate<Alert> predicate = delegate(Alert o) 
		{
			return o == null;
		};
		
		recentAlerts.RemoveAll(predicate);
		
		// Expired alerts are collected first and removed in a second loop, because removing from
		// recentAlerts while enumerating it would throw.
		List<Alert>	recentAlertsToSpaz = new List<Alert>();
		foreach	(Alert recentAlert in recentAlerts)
		{
			if (recentAlert.UpdateSpazTimer(Time.deltaTime))
			{
				recentAlertsToSpaz.Add(recentAlert);
			}
		}
		foreach (Alert recentAlert in recentAlertsToSpaz)
		{
			recentAlerts.Remove(recentAlert);
			Destroy(recentAlert.gameObject);
		}
	}
	
	private void OnAlert(ref Alert NewAlert)
	{
		if (null != NewAlert)
		{
			Debug.Log("Got alert:" + NewAlert.typeOfAlert + "," + NewAlert.teamID + "," + localTeam + "," + ((null != NewAlert.victim) ? NewAlert.victim.name : "null"));

			if (uLink.Network.isServerOrCellServer || IsAlertAlreadyActiveOrQueuedOrSpazzed(NewAlert))
			{
				// An alert added here has no started spaz timer, so it reports elapsed on the next
				// Update and is destroyed then.
				recentAlerts.Add(NewAlert);
			}
			else
			{
				DoAlert(NewAlert);
			}
		}
	}
	
	private void OnGetAlertByType(ref Alert.AlertType Type, ref Alert FetchedAlert)
	{
		// Hands back the first prefab of the requested type, or null when none matches.
		FetchedAlert = null;
		foreach (Alert alert in alertPrefabs)
		{
			if (alert.typeOfAlert == Type)
			{
				FetchedAlert = alert;
				break;
			}
		}
	}

	private void OnEnableAlerts(ref bool enable)
	{
		alertsEnabled = enable;
	}
	
	public void FinishAlert()
	{
		if (null != currentDisplayedAlert)
		{
			if (null != masterPanel)
			{
				masterPanel.Dismiss();
			}
			currentDisplayedAlert.transform.parent 		= null;
			
			recentAlerts.Add(currentDisplayedAlert);
			
			currentDisplayedAlert = null;
		}
		displayTimer = null;
		
		// DoAlert may destroy an alert instead of showing it, when alerts are disabled or there is
		// no text for the viewer's side, so the loop keeps taking the head of the queue until one
		// shows or the queue is empty.
		while (pendingAlerts.Count > 0 && null == currentDisplayedAlert)
		{
			Alert newDisplayAlert = pendingAlerts[0];
			DoAlert(newDisplayAlert);
			pendingAlerts.RemoveAt(0);
		}
	}
	
	private bool IsAlertAlreadyActiveOrQueuedOrSpazzed(Alert NewAlert)
	{
		if (NewAlert.Equals(currentDisplayedAlert))
		{
			return true;
		}

		if (pendingAlerts.Contains(NewAlert))
		{
			return true;
		}

		if (recentAlerts.Contains(NewAlert))
		{
			return true;
		}

		return false;
	}
	
	private void DoAlert(Alert NewAlert)
	{
		if (null == currentDisplayedAlert)
		{
			if (null == NewAlert || null == masterPanel)
			{
				return;
			}
			
			ProcessPendingAlerts(NewAlert);
			
			if (!alertsEnabled)
			{
				Destroy(NewAlert.gameObject);
				return;
			}

			Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);
		
			// Team -1 shows to everyone; otherwise the viewer needs friendly text for their own
			// team or enemy text for another team, e.g. a team 2 alert seen by team 1 shows only
			// if EnemyText is not empty.
			if ((NewAlert.teamID == -1)  ||
				(NewAlert.teamID == localTeam && NewAlert.FriendlyText.Length > 0) ||
				(NewAlert.teamID != localTeam && NewAlert.EnemyText.Length > 0))
			{
				NewAlert.transform.parent = masterPanel.transform;
				
				currentDisplayedAlert = NewAlert;
				masterPanel.SetAlert(currentDisplayedAlert);
				masterPanel.BringIn();
				displayTimer = new Timer(currentDisplayedAlert.displayTime);
	
				// begin its spaz timer
				currentDisplayedAlert.BeginSpazTimer();

				if (TutorialManager.IsTutorialActive())
				{
					// SendMessage alerts to the tutorial to see if it wants to trigger any tutorial steps
					string messageName = NewAlert.name.Replace("(Clone)", string.Empty);
					// For an instance named "Foo(Clone)" with teamID 1, this broadcasts "Foo" and
					// then "Foo1".
					Messenger.BroadcastToAllListeners(messageName);
					Messenger.BroadcastToAllListeners(messageName + NewAlert.teamID.ToString());
				}

				// Do ping based off victim transform
				if (null != NewAlert.victim)
				{
					Vector3	victimLocation = NewAlert.victim.transform.position;
					PingDisplay.PingType	pingType = (NewAlert.playAudioOnPing == true) ? PingDisplay.PingType.Audio : PingDisplay.PingType.Silent;
					Messenger<Vector3, PingDisplay.PingType>.BroadcastToAllListeners(MsgKeys.ShowPingFromWorldSpace, ref victimLocation, ref pingType);
				}
			}
			else
			{
				Destroy(NewAlert.gameObject);
			}
		}
		else
		{
			pendingAlerts.Add(NewAlert);
		}
	}
	
	/// <summary>
	/// A destruction alert about to show makes queued under-attack alerts of that kind, or queued
	/// summoning alerts for the titan, stale, so they leave the queue; the match is by type only,
	/// not by victim.
	/// </summary>
	private void ProcessPendingAlerts(Alert alertToBeAdded)
	{
		List<Alert> alertsToRemove = new List<Alert>();
		if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ShieldBattery)
		{
			foreach (Alert alert in pendingAlerts)
			{
				if (alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldBattery)
				{
					alertsToRemove.Add(alert);
				}
			}
		}
		else if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ShieldEmitter)
		{
			foreach (Alert alert in pendingAlerts)
			{
				if (alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldEmitter)
				{
					alertsToRemove.Add(alert);
				}
			}			
		}
		else if (alertToBeAdded.typeOfAlert == Alert.AlertType.Destroyed_ChaosTitan)
		{
			foreach (Alert alert in pendingAlerts)
			{
				if (alert.typeOfAlert == Alert.AlertType.Summoned_ChaosTitan
					|| alert.typeOfAlert == Alert.AlertType.Summoning_ChaosTitan)
				{
					alertsToRemove.Add(alert);
				}
			}
		}
		foreach (Alert alert in alertsToRemove)
		{
			pendingAlerts.Remove(alert);
		}
	}
}
