using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

///<summary>
///	Event reporter for Dance/Networking/HUD Achievement Popups
/// </summary>
public class AchievementTrigger : MonoBehaviour
{
	/// Instance specific variables set dynamically (NOT from inspector)
	private PlayerNode m_PlayerNode = null;
	private QuavaVoAPIModels.UserOption m_Progress = null;
	private QuavaVoAPIModels.Option m_Option = null;
	private Achievement m_Achievement = null;
	private AchievementList m_AchievementList = null;
	private bool m_HasBeenAwardedThisMatch = false;


	/// @startGroup @{
	/// <summary>
	/// Start callback
	/// </summary>
	public void Start()
	{
		// Get AchievementList for this match
		Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref m_AchievementList);
		
		// Set various default values
		m_Achievement.m_KillMultiCount = Mathf.Max(m_Achievement.m_KillMultiCount, 1);
		// m_Achievement is dereferenced here, so InitDynamic must run before Start. Multi-counts
		// below 1 become 1. A configured 0 would otherwise pass the states-count checks with no
		// states at all.
		m_Achievement.m_DamageMultiCount = Mathf.Max(m_Achievement.m_DamageMultiCount, 1);
		m_Achievement.m_DamagedMultiCount = Mathf.Max(m_Achievement.m_DamagedMultiCount, 1);

	}

	/// <summary>
	/// OnEnable callback - do all reliable listeners here
	/// Only items you want to go away when the object is diabled or destroyed should be listeners here
	/// </summary>
	public void OnEnable()
	{
		// Every listener is registered against this gameObject. Each one needs a RemoveListener in
		// OnDisable with the same message name and signature.
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, "AchieveKill", OnAchieveKill);
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, "AchieveAssist", OnAchieveAssist);
		Messenger<int, int, Loadout[]>.AddListener(gameObject, "AchieveUpgradeLoadout", OnAchieveUpgradeLoadout);
		Messenger<int>.AddListener(gameObject, "AchieveDepositATOM", OnAchieveDepositATOM);
		Messenger<Constants.Achievements>.AddListener(gameObject, "AchieveSpecial", OnAchieveSpecial);
		Messenger<Constants.Achievements>.AddListener(gameObject, "AchieveMatchEnd", OnAchieveMatchEnd);
		Messenger<GameObject, GameObject, float, Projectile>.AddListener(gameObject, "AchieveDamage", OnAchieveDamage);
		Messenger<GameObject, GameObject, Projectile>.AddListener(gameObject, "AchieveHit", OnAchieveHit);
		Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.AddListener(gameObject, "AchieveEnergy", OnAchieveEnergy);
		Messenger<GameObject, GameObject, float, Projectile>.AddListener(gameObject, "AchieveDamaged", OnAchieveDamaged);
		Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
		Messenger<GameObject, PlayerNode>.AddListener(gameObject, "DepotHealingBeginning", OnDepotHealingBeginning);
		Messenger<Constants.Achievements>.AddListener(gameObject, "ResetProgress", OnResetProgress);
	}

	/// <summary>
	/// OnDisable callback - remove all reliable listeners here
	/// Only items you want to go away when the object is diabled or destroyed should be listeners here
	/// </summary>
	public void OnDisable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, "AchieveKill", OnAchieveKill);
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, "AchieveAssist", OnAchieveAssist);
		Messenger<int, int, Loadout[]>.RemoveListener(gameObject, "AchieveUpgradeLoadout", OnAchieveUpgradeLoadout);
		Messenger<int>.RemoveListener(gameObject, "AchieveDepositATOM", OnAchieveDepositATOM);
		Messenger<Constants.Achievements>.RemoveListener(gameObject, "AchieveSpecial", OnAchieveSpecial);
		Messenger<Constants.Achievements>.RemoveListener(gameObject, "AchieveMatchEnd", OnAchieveMatchEnd);
		Messenger<GameObject, GameObject, float, Projectile>.RemoveListener(gameObject, "AchieveDamage", OnAchieveDamage);
		Messenger<GameObject, GameObject, Projectile>.RemoveListener(gameObject, "AchieveHit", OnAchieveHit);
		Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.RemoveListener(gameObject, "AchieveEnergy", OnAchieveEnergy);
		Messenger<GameObject, GameObject, float, Projectile>.RemoveListener(gameObject, "AchieveDamaged", OnAchieveDamaged);
		Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
		Messenger<GameObject, PlayerNode>.RemoveListener(gameObject, "DepotHealingBeginning", OnDepotHealingBeginning);
		Messenger<Constants.Achievements>.RemoveListener(gameObject, "ResetProgress", OnResetProgress);
	}

	public void Update()
	{
		// ManagesAchievements is true on servers and whenever this process is not a connected
		// client. Connected clients therefore never accumulate progress here. Completed
		// achievements skip the per-frame checks.
		if (ManagesAchievements() && m_Achievement != null && 
			m_Progress.Progress != QuavaVoAPIModels.UserOption.s_ProgressCompleted)
		{
			// Perform accumulate-in-time checks
			UpdateDamageAchievement();
			UpdateHitAchievement();
			UpdateEnergyAchievement();
			UpdateDamagedAchievement();
		
			// Update any state times (used for multi-kill achievements)
			m_Achievement.UpdateStates(Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Used by players to see if they are responsible for updating their own achievements.
	/// </summary>
	/// <returns></returns>
	public bool ManagesAchievements()
	{
		// On clients, watch own kills for updating UI and stats.
		return (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected));
	}
	
// End: Methods regarding managed acheivement UI elements @}

// Start: Methods regarding publicly exposed events @{

	public void InitDynamic(PlayerNode MyPlayer, Achievement MyAchieve, QuavaVoAPIModels.Option MyOption, QuavaVoAPIModels.UserOption MyProgress)
	{
		// All four references must be set before Start and before any message arrives. Handlers
		// guard m_Achievement against null but dereference m_Progress and m_Option without checks.
		m_PlayerNode = MyPlayer;
		m_Achievement = MyAchieve;
		m_Option = MyOption;
		m_Progress = MyProgress;
	}
	
	/// <summary>
	/// Awards AchieveID to the player whose EndAccountID matches, if that player sits at rank
	/// PrizeIndex in the sorted list. Tied players share a rank, and a negative PrizeIndex selects
	/// the last rank. With ResetProgressIfNotAwarded, that player's progress is reset instead when
	/// they are at any other rank. PlayersList must hold PlayerNode entries and is sorted in place,
	/// so the caller's order changes.
	/// </summary>
	public static void CheckStatsAchievement(Constants.Achievements AchieveID, IComparer SortObject, int PrizeIndex, ArrayList PlayersList, long endAccountID, bool ResetProgressIfNotAwarded)
	{
		// Make sure we have at least one player...prevents exceptions
		if (PrizeIndex >= PlayersList.Count)
		{
			// With a non-negative PrizeIndex at or beyond the player count, nothing is sorted,
			// awarded or reset.
			return;
		}
		
		PlayersList.Sort(SortObject);
		
		// Determine the final/max prize index, if not set
		if (PrizeIndex < 0)
		{
			// Counts rank boundaries so that PrizeIndex ends on the last rank. Example: sorted
			// scores 10, 10, 7, 5 have boundaries at 10/7 and 7/5, so PrizeIndex becomes 2.
			PrizeIndex = 0;
			for (int CurrIndex = 0; CurrIndex < PlayersList.Count - 1; CurrIndex++)
			{
				PlayerNode player1 = PlayersList[CurrIndex] as PlayerNode;
				PlayerNode player2 = PlayersList[CurrIndex + 1] as PlayerNode;
				
				// Increment if compare is non-zero (indicating a different rank)
				if (SortObject.Compare(player1, player2) != 0)
				{
					PrizeIndex++;
				}
			}
		}
		
		// This is the rank of the entry at CurrIndex. It advances only where neighbouring entries
		// compare unequal, so for 10, 10, 7 the markers are 0, 0, 1.
		int PrizeMarker = 0;
		for (int CurrIndex = 0; CurrIndex < PlayersList.Count; CurrIndex++)
		{
			PlayerNode player1 = PlayersList[CurrIndex] as PlayerNode;
				
			// Award if this is the current player
			if (player1.Metrics.EndAccountID == endAccountID)
			{
				// Make sure the index is our prize marker index                                                  
				if (PrizeIndex == PrizeMarker)
				{
					// Sent to the matched player's listener. OnAchieveMatchEnd there still checks
					// that its achievement is of MatchEnd type and has this option index.
					Messenger<Constants.Achievements>.Broadcast(player1.Achievements.Listener, "AchieveMatchEnd", ref AchieveID);
		
					// Stop processing if we don't want to subsequetly reset progress for non-winners
					if (ResetProgressIfNotAwarded == false)
					{
						return;
					}
				}

				// Reset progress for others
				else if (ResetProgressIfNotAwarded == true)
				{
					// Only the matching account is reset, not every other player in the list.
					Messenger<Constants.Achievements>.Broadcast(player1.Achievements.Listener, "ResetProgress", ref AchieveID);
				}
			}
			
			// Watch for next prize
			if (CurrIndex < PlayersList.Count - 1)
			{
				PlayerNode player2 = PlayersList[CurrIndex + 1] as PlayerNode;
					
				// Award to all duplicates below the prize index.
				if(SortObject.Compare(player1, player2) != 0)
				{
					PrizeMarker++;
					
					// Early out if we only want the current index
					if (ResetProgressIfNotAwarded == false && PrizeMarker > PrizeIndex)
					{
						return;
					}
				}
			}
		}
	}
// End: Methods regarding publicly exposed events @}

// Start: Methods regarding private events @{
	/// <summary>
	/// Mark the achievement completed and fire off any needed messages (internal use)
	/// </summary>
	private void DoAchievement()
	{
		// Don't attempt to award achievement more than once and make sure we are the managing player
		if (!ManagesAchievements() ||
			m_Achievement.GetHasBeenAwarded(m_PlayerNode.Metrics.EndAccountID))
		{
			// The awarded flag is kept per EndAccountID. It blocks a second award until the
			// repeatable branch below clears it.
			return;
		}

		// In the tutorial only tutorial achievements count, and offline no online achievements count
		if ((TutorialManager.IsTutorialActive() && !m_Option.HasExtra("tutorial")) ||
			(OfflineManager.IsOfflineMode() && m_Option.HasExtra("online")))
		{
			return;
		}
		
		// 1. Achievement is repeatable or
		// 2. Achievement is one time and player has not unlocked it before
		if (!m_Option.IsRepeatable && m_Progress.Unlocked)
		{
			return;
		}

		// Show solid badge now we unlocked the achievement
		m_Progress.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
		
		// Find AchievementList on demand in case we didn't find it when ins match started.
		if (null == m_AchievementList)
		{
			// Looked up again because the lookup in Start may have found no AchievementList. The
			// index lookup below depends on it.
			Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref m_AchievementList); 
		}
		
		// Mark this achievement as having been awarded for this user (so it cannot be awarded more than once).
		m_Achievement.SetHasBeenAwarded(m_PlayerNode.Metrics.EndAccountID, true);
		m_PlayerNode.Metrics.AchievementUnlocked(m_Achievement.m_OptionIndex);
		// Save progress locally to undo progress upon death.
		SaveProgress();

		// Update client stats
		if (null != NetworkObject.sm_Self)
		{
			// Skipped when there is no NetworkObject self instance.
			NetworkObject.sm_Self.SendAllPlayersStatsToClient(m_PlayerNode);
		}

		// Send notice to server's HUD of unlocking implying some stat on a client now needs displayed
		int AchieveIndex = m_AchievementList.GetIndexFromAchievement(m_Achievement);
		// Computed before Count and m_HasBeenAwardedThisMatch change below. It is true when Count
		// is zero, on the first award of this match, and always for MatchEnd achievements. A
		// repeat award within one match reports false. Computing it after those lines would make
		// every non-MatchEnd award report false.
		bool AchievementUnlocked = (!(m_Progress.Count != 0 && m_HasBeenAwardedThisMatch == true) || (m_Achievement.m_AchievementType == Achievement.AchievementType.MatchEnd));
		Messenger<int, bool>.Broadcast(gameObject, "DoServerUIAchievement", ref AchieveIndex, ref AchievementUnlocked);

		m_Progress.Count++;
		m_HasBeenAwardedThisMatch = true;
		
		// Handling multiple instances of non-multi match achievements
		if (m_Option.IsRepeatable && (!m_Option.HasExtra("matchReset")|| m_Option.HasExtra ("multiMatch")))
		{
			// Revert the achievement so it can be performed again, but don't blingify it a second time.
			m_Progress.Progress = 0f;
			// The value saved above is still the completed one, because SaveProgress ran before
			// this reset.
			m_Achievement.SetHasBeenAwarded(m_PlayerNode.Metrics.EndAccountID, false);
		}

		// Runs only for the local player on a process that is neither a server nor a connected
		// client.
		if (null != m_PlayerNode && m_PlayerNode.m_IsMe && !uLink.Network.isServerOrCellServer && (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))) 
		{
			// Prepare Achievement Option ID
			int OptionID = (int)m_Achievement.m_OptionIndex;

			// Tutorial is handled offline. Save progress (in the tutorial those don't get saved other ways).
			// Stats get PROCESSED (in OnAchievementsActionComplete) at the end of the match. (I.E., HUD displays when achievement + stat unlocked.)
			if (TutorialManager.IsTutorialActive() && m_Option.UserSettable)
			{
				string Progress = null;
				Messenger<long, int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOptionForUser", ref m_PlayerNode.Metrics.EndAccountID, ref OptionID, ref m_Progress.ParentOptionID, ref m_Progress.Progress, ref Progress);
				Messenger.BroadcastToAllListeners("DrameLor:SaveUserOptions");
				
				// If we are out of the tutorial already, mark as unlocked (if not, another achievement will unlock too).
				Messenger<int, bool>.BroadcastToAllListeners("DoClientUIAchievement", ref AchieveIndex, ref AchievementUnlocked);
			}
			// Send packet to DrameLor in main menu
			else
			{
				// Outside the tutorial, the option ID, list index and unlocked flag are handed to
				// DrameLor.
				Messenger<int, int, bool>.BroadcastToAllListeners("DrameLor:RequestOfflineAchievement", ref OptionID, ref AchieveIndex, ref AchievementUnlocked);
			}
		}
	}

	/// <summary>
	///  Sends a save request to the DrameLor telling it to store the achievement progress on local disk.
	/// </summary>
	private void SaveProgress()
	{
		// Saving happens only on a server and only for accounts with a positive EndAccountID.
		// Anywhere else, progress exists only in memory.
		if (!uLink.Network.isServerOrCellServer || m_PlayerNode.Metrics.EndAccountID <= 0)
		{
			return;
		}

		int OptionID = (int)m_Achievement.m_OptionIndex;
		
		// Save the progress to local disk.
		string Progress = null;
		Messenger<long, int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOptionForUser", ref m_PlayerNode.Metrics.EndAccountID, ref OptionID, ref m_Progress.ParentOptionID, ref m_Progress.Progress, ref Progress);

	}

	/// <summary>
	/// Sends a save request to the DrameLor telling it to reset the achievement progress on local disk to zero
	/// </summary>
	private void ResetProgress()
	{
		// On clients, and for accounts without a positive ID, this returns before zeroing, so
		// in-memory progress is left unchanged as well.
		if (!uLink.Network.isServerOrCellServer || m_PlayerNode.Metrics.EndAccountID <= 0)
		{
			return;
		}

		// Resets achievement on server.
		m_Progress.Progress = 0;
		
		int OptionID = (int)m_Achievement.m_OptionIndex;
		
		// Save the progress to local disk.
		string Progress = null;
		Messenger<long, int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOptionForUser", ref m_PlayerNode.Metrics.EndAccountID, ref OptionID, ref m_Progress.ParentOptionID, ref m_Progress.Progress, ref Progress);
	}
	
	private void OnAchieveAssist(ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
	{
		if (null != m_Achievement && m_Achievement.m_AchievementType == Achievement.AchievementType.Assist)
		{
			KillAchievement (m_Achievement.m_AchievementType, ref Victim, ref Instigator, ref InstigatorPlayerNode, ref ProjectileGameObject);
		}
	}

	private void OnAchieveKill(ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
	{
		if (null == m_Achievement || null == m_PlayerNode)
		{
			return;
		}

		// Do handling for first regular Kill achievement first
		bool Process = false;
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Kill)
		{
			// A Kill counts only when this player is the instigator. Assist events bypass this
			// method and go straight to KillAchievement.
			Process = (m_PlayerNode == InstigatorPlayerNode);
		}
		else if (m_Achievement.m_AchievementType == Achievement.AchievementType.TeamKill)
		{
			// Perform on this player's TeamKill...
			if (null != InstigatorPlayerNode)
			{
				// Any kill by a teammate counts, including this player's own.
				Process = (InstigatorPlayerNode.Metrics.Team == m_PlayerNode.Metrics.Team);
			}
			else if (null != Instigator)
			{
				int InstigatorTeamIndex = -1;
				// The team stays -1 if nothing answers, so the kill then counts only if this
				// player's team is also -1.
				Messenger<int>.Broadcast(Instigator, "GetTeam", ref InstigatorTeamIndex, true);
				Process = (InstigatorTeamIndex == m_PlayerNode.Metrics.Team);
			}
		}

		if (Process)
		{
			KillAchievement (m_Achievement.m_AchievementType, ref Victim, ref Instigator, ref InstigatorPlayerNode, ref ProjectileGameObject);
		}
	}

	/// <summary>
	/// Called when killed or assisted
	/// </summary>
	/// <param name="Victim"></param>
	/// <param name="Instigator"></param>
	/// <param name="InstigatorPlayerNode"></param>
	/// <param name="ProjectileGameObject"></param>
	private void KillAchievement(Achievement.AchievementType achieveType, ref GameObject Victim, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
	{
		// A KillCount of zero or less turns kill tracking off for this achievement.
		if (!ManagesAchievements() ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_KillCount <= 0)
		{
			return;
		}

		// Determine if kill or team kill for this player.
		if (m_Achievement.m_KillTag != KillTag.KillTagType.None && null != Victim)
		{
			// If kill type is supposed to be against ourself but the instigator doesn't match the victim...
			if (m_Achievement.m_KillTag == KillTag.KillTagType.Self)
			{
				if (Instigator != Victim)
				{
					return;
				}
			}
			// Or, if kill type is not supposed to damage ourself and the instigator matches the victim...
			else if (m_Achievement.m_KillTag == KillTag.KillTagType.Player && Instigator == Victim)
			{
				return;
			}
			// Otherwise, we're checking for specific kill tags...
			else
			{
				bool FoundTag = false;
				Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref m_Achievement.m_KillTag, ref m_Achievement.m_KillSubTag, ref FoundTag, true);
				if (!FoundTag)
				{
					return;
				}
			}
		}

		// No Damage From Victim achievement
		if (m_Achievement.m_KillFlag != Achievement.KillFlag.None) 
		{   
			switch (m_Achievement.m_KillFlag)
			{
				case Achievement.KillFlag.NoDamageFromVictim:
					if (null != Victim && null != Instigator && null != NetworkObject.sm_Self)
					{
						PlayerNode VictimPlayer = null;
						Messenger<PlayerNode>.Broadcast(Victim, "GetPlayerNode", ref VictimPlayer, true);
						
						EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
						// Starts at 1 so that, if no value is written back, the kill is treated as
						// damaged by the victim and rejected.
						float Damage = 1.0f;
						Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Instigator, "GetDamageFromPlayer", ref EnergyType, ref VictimPlayer, ref Damage, false);
						if (Damage > 0)
						{
							// Damaged by victim, so shouldn't award
							return;
						}
					}
					break;
					
				case Achievement.KillFlag.NoDamageToVictimFromOtherPlayers:
					if (null != Victim && null != m_PlayerNode)
					{
						EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
						float TotalDamage = 0.0f;
						Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetDamageFromAllPlayers", ref EnergyType, ref TotalDamage);

						float DamageFromMe = 0.0f;
						Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Victim, "GetDamageFromPlayer", ref EnergyType, ref m_PlayerNode, ref DamageFromMe, false);
						
						// Passes only when all damage on the victim came from this player,
						// compared with a float tolerance. Example: 100 total with 100 from this
						// player passes; 100 total with 60 from this player fails.
						if (!Utilities.AreFloatsEqual(TotalDamage, DamageFromMe))
						{
							// Damaged by someone else other than victim, so shouldn't award
							return;
						}
					}
					break;
			} 
		}
		
		// Make sure achievement specific kill within distance is reached, if set
		if (m_Achievement.m_KillWithinDistance >= 0.0f)
		{
			if (null == Victim || null == Instigator)
			{
				return;
			}
			
			float Distance = Vector3.Distance (Victim.transform.position, Instigator.transform.position);
			if (Distance > m_Achievement.m_KillWithinDistance)
			{
				return;
			}
		}

		// Make sure achievement specific kill outside distance is reached, if set
		if (m_Achievement.m_KillOutisdeDistance >= 0.0f)
		{
			if (null == Victim || null == Instigator)
			{
				return;
			}
			
			float Distance = Vector3.Distance (Victim.transform.position, Instigator.transform.position);
			if (Distance < m_Achievement.m_KillOutisdeDistance)
			{
				return;
			}
		}

		// Retrieve Projectile Component, if it is set
		Projectile Projectile = null;
		if (null != ProjectileGameObject)
		{
			Projectile = ProjectileGameObject.GetComponent<Projectile>();
		}

		// Verify min collision count, if set
		if (m_Achievement.m_KillMinCollisionCount >= 0 &&
			(null == Projectile || Projectile.GetCollisionCount() < m_Achievement.m_KillMinCollisionCount))
		{
			return;
		}

		// Verify min victim cargo percentage, if set
		if (m_Achievement.m_KillWithMinCargoPercent >= 0.0f)
		{   
			if (null == Victim)
			{
				return;
			}

			ScrapPool VictimScrapPool = Victim.GetComponent<ScrapPool>();
			if (null != VictimScrapPool && VictimScrapPool.GetCapacity() > 0)
			{
				int CargoAmount = VictimScrapPool.GetScrapInCargoAtDeath();
				// Cargo percent is rounded to a whole number: 37 of 120 gives 30.83, stored as 31.
				// A victim without a ScrapPool, or with zero capacity, passes.
				float CargoPercent = 
						Mathf.RoundToInt((float)CargoAmount / VictimScrapPool.GetCapacity() * 100.0f);
				if (CargoPercent < m_Achievement.m_KillWithMinCargoPercent)
				{
					return;
				}
			}
		}

		// Verify minimum damage dealt
		if (m_Achievement.m_KillDamageDoneToVictim >= 0.0f && null != Victim && null != m_PlayerNode)
		{
			EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
			float Damage = 0.0f;
			Messenger<EnergyPool.Type, PlayerNode, float>.Broadcast(Victim, "GetDamageFromPlayer", ref EnergyType, ref m_PlayerNode, ref Damage, false);
			if (Damage < m_Achievement.m_KillDamageDoneToVictim)
			{
				return;
			}
		}

		// Process special projectile flags when no projectiles are set explicity.
		if (Achievement.ProjectileFlag.None != m_Achievement.m_KillProjectileFlag)
		{
			if (null == Projectile || null == Victim)
			{
				return;
			}
			
			switch(m_Achievement.m_KillProjectileFlag)
			{
				case Achievement.ProjectileFlag.IsReturning:
					if (!Projectile.IsReturningToFirer())
					{
						return;
					}
					break;

				case Achievement.ProjectileFlag.UndamagedByOtherProjectiles:
					// The victim must have taken no damage from projectile prefabs other than
					// those in m_KillWithProjectiles.
					List<Projectile> OtherProjectiles = new List<Projectile>(m_Achievement.m_KillWithProjectiles);

					EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
					float Damage = 0.0f;
					Messenger<EnergyPool.Type, List<Projectile>, float>.Broadcast(Victim, "GetDamageFromProjectilePrefabsOtherThan", ref EnergyType, ref OtherProjectiles, ref Damage, false);
					if (Damage > 0)
					{
						return;
					}
					break;
			}
		}	
		
		// Verify only specific projectiles used, if specified
		if (null != m_Achievement.m_KillWithProjectiles && m_Achievement.m_KillWithProjectiles.Length > 0)
		{
			if (null == Projectile)
			{
				return;
			}

			bool CollidingWithExpectedPrefab = false;
			for(int i = 0; i < m_Achievement.m_KillWithProjectiles.Length; i++)
			{
				// Matches by comparing the projectile's prefab instance ID with each listed
				// prefab. Null entries are skipped.
				if (null != m_Achievement.m_KillWithProjectiles[i] && 
					Projectile.GetMyPrefab().GetInstanceID() == m_Achievement.m_KillWithProjectiles[i].gameObject.GetInstanceID())
				{
					CollidingWithExpectedPrefab = true;
					break;
				}
			} 

			if (!CollidingWithExpectedPrefab)
			{
				return;
			}
		}
		
		// Handle either kills in a short amount of time or as for a certain number of victims.
		if (m_Achievement.m_KillMultiCount > 1 &&
			m_Achievement.m_KillMultiTime >= 0.0f)
		{
			// Add another state if within time
			if (null == Victim)
			{
				return;
			}

			// Each victim is recorded by instance ID with a lifetime of m_KillMultiTime, and
			// Update ages these states. Example: a count of 3 and a time of 5 needs three recorded
			// victims live at once. Progress only rises when that condition holds.
			m_Achievement.SetState(Victim.GetInstanceID(), m_Achievement.m_KillMultiTime);
			
			// Perform multi-kill achievement check
			if (m_Achievement.GetStatesCount() < m_Achievement.m_KillMultiCount)
			{
				return;
			}
		}

		// Verify Near Tags nearby
		if (m_Achievement.m_KillNearTags.Length > 0 &&
			m_Achievement.m_KillNearDistance > 0.0f)
		{
			if (null == Instigator)
			{
				return;
			}

			// The sphere also finds the instigator's own colliders, which the loop skips.
			Collider[] Nearby = Physics.OverlapSphere(Instigator.transform.position, m_Achievement.m_KillNearDistance);
			bool FoundNearbyWithTag = false;
			foreach(Collider x in Nearby)
			{
				bool HasMatch = false;
				Messenger<KillTag.KillTagType[], bool>.Broadcast(x.gameObject, "GetMatchesKillTags", ref m_Achievement.m_KillNearTags, ref HasMatch, true);
				if (HasMatch)
				{
					// Check Instigator has same team as x
					int InstigatorTeamIndex = -1;
					Messenger<int>.Broadcast(Instigator, "GetTeam", ref InstigatorTeamIndex, true);

					int XteamIndex = -1;
					Messenger<int>.Broadcast(x.gameObject, "GetTeam", ref XteamIndex, true);

					// If (EnemyCheckOnly is true and they are the same team) OR (EnemyCheckOnly is false and they aren't the same team) OR (we are dealing with the same object)
					if((m_Achievement.m_KillNearEnemy && InstigatorTeamIndex == XteamIndex) || 
						(!m_Achievement.m_KillNearEnemy && InstigatorTeamIndex != XteamIndex) ||
						x.gameObject == Instigator) 
					{
						// Same team, try next object
						continue;
					}

					FoundNearbyWithTag = true;
					break;
				}
			}

			if (!FoundNearbyWithTag)
			{
				return;
			}
		}

		// Award any kill achievement
		m_Progress.Progress++;
		if (m_Progress.Progress >= m_Achievement.m_KillCount)
		{
			DoAchievement();
		}
		
		// Save progress for kill achievement.
		else
		{
			SaveProgress();
		}
	}

	/// <summary>
	/// Upgrade loadout sent by PlayerNode.cs
	/// </summary>
	/// <param name="LoadoutIndex"></param>
	/// <param name="LoadoutLevel"></param>
	/// <param name="Loadouts"></param>
	private void OnAchieveUpgradeLoadout(ref int LoadoutIndex, ref int LoadoutLevel, ref Loadout[] Loadouts)
	{
		// Bail out if Loadout upgrade task is ignoreable or not to the specified level, or not the correct achievement type, or already unlocked
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Upgrade ||
			m_Achievement.m_UpgradeLevel <= 0)
		{
			return;
		}

		// Slot -1 means every slot in Hardpoints.Slot must reach the level. Loadouts must have at
		// least that many entries, and null slots do not block the award.
		if (m_Achievement.m_UpgradeSlotIndex == -1)
		{
			// Loadout slot isn't specified, so make sure ALL the loadouts are updated
			for(int SlotIndex = 0; SlotIndex < Enum.GetValues(typeof(Hardpoints.Slot)).Length; SlotIndex++)
			{
				Loadout CurrentLoadout = Loadouts[SlotIndex];
				if (null != CurrentLoadout && CurrentLoadout.m_UpgradeLevel < m_Achievement.m_UpgradeLevel)
				{
					// If we didn't find a loadout that matched our requirement, then we shouldn't reward.
					return;
				}
			}
		
			// All passed, so reward
			DoAchievement();
		}
		else 
		{		
			// Loadout is supplied AND level is correct for that slot/new level is correct, so award.
			if (m_Achievement.m_UpgradeSlotIndex == LoadoutIndex && 
				LoadoutLevel >= m_Achievement.m_UpgradeLevel)
			{
				DoAchievement();
			}
		}
	}
	
	/// <summary>
	/// Atom balance sent by PlayerNode.cs
	/// </summary>
	/// <param name="DepositedATOM"></param>
	private void OnAchieveDepositATOM(ref int DepositedATOM)
	{
		// Bail out if there is no deposit amount to reach, or not the correct achievement type, or already unlocked
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Deposit ||
			m_Achievement.m_DepositAmount <= 0)
		{
			return;
		}
		
		// Deposits accumulate in memory, and progress below the target is not saved here.
		m_Progress.Progress += DepositedATOM;
		if (m_Progress.Progress >= m_Achievement.m_DepositAmount)
		{
			DoAchievement();
		}
	}

	/// <summary>
	/// Extra achievements
	/// </summary>
	/// <param name="AchievementID"></param>
	private void OnAchieveSpecial(ref Constants.Achievements AchievementID)
	{
		// Bail out if Special upgrade task is ignorable or not to the specified level, or not the correct achievement type, or already unlocked
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Special ||
			m_Achievement.m_OptionIndex != AchievementID)
		{
			return;
		}

		// Special achievements complete on a single matching event.
		m_Progress.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
		DoAchievement();
	}

	/// <summary>
	/// Called at the end of a match to indicate that various achievement should be awared
	/// </summary>
	/// <param name="AchievementID"></param>
	private void OnAchieveMatchEnd(ref Constants.Achievements AchievementID)
	{
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.MatchEnd ||
			m_Achievement.m_OptionIndex != AchievementID)
		{
			return;
		}

		// Match win achievements - negative count means it blindly wins each match 
		if (m_Achievement.m_MatchEndCount < 0.0f)
		{
			m_Progress.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
		}

		// Match win achievement will only reward if winning several times
		else
		{
			m_Progress.Progress++;
		}
		
		if (m_Progress.Progress >= m_Achievement.m_MatchEndCount)
		{
			DoAchievement();
		}
		
		// Save progress for match win achievement.
		else
		{
			SaveProgress();
		}
	}
	
	/// <summary>
	/// Called when damage is inflicted by player
	/// </summary>
	/// <param name="Victim"></param>
	/// <param name="Instigator"></param>
	/// <param name="EnergyDelta"></param>
	/// <param name="DamagingProjectile"></param>
	private void OnAchieveDamage(ref GameObject Victim, ref GameObject Instigator, ref float EnergyDelta, ref Projectile DamagingProjectile)
	{
		// Bail out if progress met, or not damaged type, or not to specified damage level, or only done upon death
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Damage ||
			Utilities.AreFloatsEqual(0.0f, EnergyDelta) ||
			Utilities.AreFloatsEqual(0, m_Achievement.m_DamageCount) ||
			((m_Achievement.m_DamageCount > 0 && EnergyDelta > 0) || (m_Achievement.m_DamageCount < 0 && EnergyDelta < 0)))
		{
			return;
		}
		
		// Determine if damage is for a specific damage kind, maybe even self and reject as necessary.
		if (m_Achievement.m_DamageTag != KillTag.KillTagType.None && null != Victim)
		{
			// If kill type is supposed to be against ourself but the instigator doesn't match the victim...
			if (m_Achievement.m_DamageTag == KillTag.KillTagType.Self)
			{
				if (Instigator != Victim)
				{
					// Don't process damage as the victim is not self
					return;
				}
			}
			// Or, if kill type is not supposed to damage ourself and the instigator matches the victim...
			else if (m_Achievement.m_DamageTag == KillTag.KillTagType.Player && Instigator == Victim)
			{
				// Don't process damage because victim is player
				return;
			}
			// Otherwise, we're checking for specific kill tags...
			else
			{
				bool FoundTag = false;
				Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref m_Achievement.m_DamageTag, ref m_Achievement.m_DamageSubTag, ref FoundTag, false);
				if (!FoundTag)
				{
					// Don't process damage because victim does not match supplied damage tag
					return;
				}
			}
		}
		
		// Verify Projectile Matches
		if (m_Achievement.m_DamageWithProjectiles != null &&
			m_Achievement.m_DamageWithProjectiles.Length > 0 && 
			null != DamagingProjectile)
		{
			bool CollidingWithExpectedPrefab = false;
			for(int i = 0; i < m_Achievement.m_DamageWithProjectiles.Length; i++)
			{
				if (null != m_Achievement.m_DamageWithProjectiles[i] && 
					DamagingProjectile.GetMyPrefab().GetInstanceID() == m_Achievement.m_DamageWithProjectiles[i].gameObject.GetInstanceID())
				{
					CollidingWithExpectedPrefab = true;
					break;
				}
			} 
			
			if (!CollidingWithExpectedPrefab)
			{
				return;
			}
		}
		
		// If there is a target energy percent, verify it has been met.
		if (m_Achievement.m_DamageVictimEnergyBelowPercent >= 0)
		{
			if (null == Victim)
			{
				return;
			}

			EnergyPool.Type EnergyType = EnergyPool.Type.HEALTH;
			
			float CurrEnergy = 0.0f;
			Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetCurrentEnergy", ref EnergyType, ref CurrEnergy, true);
			
			float MaxEnergy = 0.0f;
			Messenger<EnergyPool.Type, float>.Broadcast(Victim, "GetMaxEnergy", ref EnergyType, ref MaxEnergy, true);
			
			// A non-positive maximum, including a victim that reports nothing, fails the check
			// instead of dividing by zero.
			if (MaxEnergy <= 0)
			{
				return;
			}
			
			// Example: 30 of 200 is 15 percent, which passes a threshold of 20.
			float EnergyPercent = (CurrEnergy / MaxEnergy) * 100.0f;
			if (EnergyPercent > m_Achievement.m_DamageVictimEnergyBelowPercent)
			{
				return;
			}
		}

		// A non-negative m_DamageTime switches to a rolling window. States and historic damage
		// expire after that time, and progress becomes the window total rather than a running sum.
		if (m_Achievement.m_DamageTime >= 0.0f)
		{
			if (null != Victim)
			{
				m_Achievement.SetState(Victim.GetInstanceID(), m_Achievement.m_DamageTime);
				// Stored as a magnitude so that an energy loss or gain is a positive amount.
				m_Achievement.AddHistoricDamage(Mathf.Abs(EnergyDelta), m_Achievement.m_DamageTime);

				// When m_DamageContinuousTime is set, progress comes from UpdateDamageAchievement
				// instead of from here.
				if ((m_Achievement.m_DamageMultiCount <= 1 || m_Achievement.GetStatesCount() >= m_Achievement.m_DamageMultiCount) && 
					m_Achievement.m_DamageContinuousTime < 0.0f)
				{
					float HistoTotal = m_Achievement.GetHistoricDamageTotal();
					SetDamageAchievementProgress(HistoTotal);
				}
			}
		}
		else
		{
			// Without a window, magnitudes add up across events: progress of 120 plus a delta of
			// -30 gives 150.
			SetDamageAchievementProgress(m_Progress.Progress + Mathf.Abs (EnergyDelta));
		}
	}

	/// <summary>
	/// Called when projectile was about to hit something
	/// </summary>
	/// <param name="Victim"></param>
	/// <param name="Instigator"></param>
	/// <param name="HittingProjectile"></param>
	private void OnAchieveHit(ref GameObject Victim, ref GameObject Instigator, ref Projectile HittingProjectile)
	{
		// Preliminary checks
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Hit ||
			m_Achievement.m_HitTime < 0.0f ||
			null == m_Achievement.m_HitGroups ||
			m_Achievement.m_HitGroups.Length <= 0 ||
			m_Achievement.m_HitVictimCount <= 0 ||
			null == Victim || 
			null == Instigator)
		{
			return;
		}

		// If HittingProjectile is set, it has to be calling this...
		if (null != HittingProjectile)
		{
			// Determine if hit is for a specific damage kind, maybe even self and reject as necessary.
			if (m_Achievement.m_HitTag != KillTag.KillTagType.None)
			{
				// If hit type is supposed to be against ourself but the instigator doesn't match the victim...
				if (m_Achievement.m_HitTag == KillTag.KillTagType.Self)
				{
					if (Instigator != Victim)
					{
						// Don't process damage as the victim is not self
						return;
					}
				}
				// Or, if hit type is not supposed to damage ourself and the instigator matches the victim...
				else if (m_Achievement.m_HitTag == KillTag.KillTagType.Player && Instigator == Victim)
				{
					// Don't process damage because victim is player
					return;
				}
				// Otherwise, we're checking for specific kill tags...
				else
				{
					bool FoundTag = false;
					Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Victim, "GetMatchesKillTag", ref m_Achievement.m_HitTag, ref m_Achievement.m_HitSubTag, ref FoundTag, false);
					if (!FoundTag)
					{
						// Don't process damage because victim does not match supplied damage tag
						return;
					}
				}
			}

			// Every group whose projectile list is empty, or contains the hitting projectile's
			// prefab, records the victim for m_HitTime. A null HittingProjectile records nothing.
			foreach(Achievement.HitGroup Group in m_Achievement.m_HitGroups)
			{
				// Verify Projectile Matches
				if (Group.m_HitWithProjectiles == null ||
					Group.m_HitWithProjectiles.Length <= 0)
				{
					Group.AddState(Victim.GetInstanceID(), m_Achievement.m_HitTime);
				}
				else
				{
					foreach(Projectile Proj in Group.m_HitWithProjectiles)
					{
						if (null != Proj && 
							HittingProjectile.GetMyPrefab().GetInstanceID() == Proj.gameObject.GetInstanceID())
						{
							Group.AddState(Victim.GetInstanceID(), m_Achievement.m_HitTime);
							break;
						}
					} 
				}
			}
		}
	}
	
	/// <summary>
	/// Called when energy amounts have changed (for accumulating DPS based achievements)
	/// </summary>
	private void OnAchieveEnergy(ref EnergyPool.Type EnergyType, ref Player TargetPlayer, ref PlayerNode TargetPlayerNode, ref float CurrentEnergy, ref float MaxEnergy)
	{
		// Preliminary checks
		if (EnergyPool.Type.HEALTH == EnergyType &&
			ManagesAchievements() &&
			null != m_Achievement &&
			m_Progress.Progress != QuavaVoAPIModels.UserOption.s_ProgressCompleted &&
			m_Achievement.m_AchievementType == Achievement.AchievementType.Energy &&
			m_Achievement.m_EnergyMinPercent > 0.0f &&
			m_Achievement.m_EnergyTime > 0.0f &&
			m_PlayerNode == TargetPlayerNode &&
			MaxEnergy > 0)
		{
			// An elapsed time of -1 means the clock is not running. Reaching the minimum percent
			// starts the clock at 0 once, and dropping below stops it. Example: a minimum of 75
			// with 150 of 200 health is 75 percent, which is enough.
			bool EnoughHealth = (((CurrentEnergy / MaxEnergy) * 100.0f) >= m_Achievement.m_EnergyMinPercent);
			if (EnoughHealth && m_Achievement.GetEnergyTimeElapsed() < 0.0f)
			{
				m_Achievement.SetEnergyTimeElapsed(0.0f);
			}
			else if (!EnoughHealth)
			{
				m_Achievement.SetEnergyTimeElapsed(-1.0f);
			}
		}
	}

	private void OnAchieveDamaged(ref GameObject Victim, ref GameObject Instigator, ref float EnergyDelta, ref Projectile DamagingProjectile)
	{
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted ||
			m_Achievement.m_AchievementType != Achievement.AchievementType.Damaged ||
			Utilities.AreFloatsEqual(0.0f, EnergyDelta) ||
			Utilities.AreFloatsEqual(0, m_Achievement.m_DamagedCount) ||
			((m_Achievement.m_DamagedCount > 0 && EnergyDelta > 0) || (m_Achievement.m_DamagedCount < 0 && EnergyDelta < 0)))
		{
			return;
		}
		
		// Determine if damage is for a specific damage kind, maybe even self and reject as necessary.
		if (m_Achievement.m_DamagedTag != KillTag.KillTagType.None && null != Instigator)
		{
			// If kill type is supposed to be against ourself but the instigator doesn't match the victim...
			if (m_Achievement.m_DamagedTag == KillTag.KillTagType.Self)
			{
				if (Instigator != Victim)
				{
					// Don't process damage as the victim is not self
					return;
				}
			}
			// Or, if kill type is not supposed to damage ourself and the instigator matches the victim...
			else if (m_Achievement.m_DamagedTag == KillTag.KillTagType.Player && Instigator == Victim)
			{
				// Don't process damage because victim is player
				return;
			}
			// Otherwise, we're checking for specific kill tags...
			else
			{
				bool FoundTag = false;
				// The tag is tested on the instigator, the source of the damage, not on the
				// victim.
				Messenger<KillTag.KillTagType, KillTag.KillTagSubType, bool>.Broadcast(Instigator, "GetMatchesKillTag", ref m_Achievement.m_DamagedTag, ref m_Achievement.m_DamagedSubTag, ref FoundTag, false);
				if (!FoundTag)
				{
					// Don't process damage because victim does not match supplied damage tag
					return;
				}
			}
		}
		
		// Verify Projectile Matches
		if (m_Achievement.m_DamagedWithProjectiles != null &&
			m_Achievement.m_DamagedWithProjectiles.Length > 0 && 
			null != DamagingProjectile)
		{
			bool CollidingWithExpectedPrefab = false;
			for(int i = 0; i < m_Achievement.m_DamagedWithProjectiles.Length; i++)
			{
				if (null != m_Achievement.m_DamagedWithProjectiles[i] && 
					DamagingProjectile.GetMyPrefab().GetInstanceID() == m_Achievement.m_DamagedWithProjectiles[i].gameObject.GetInstanceID())
				{
					CollidingWithExpectedPrefab = true;
					break;
				}
			} 
			
			if (!CollidingWithExpectedPrefab)
			{
				return;
			}
		}

		if (m_Achievement.m_DamagedTime >= 0.0f)
		{
			if (null != Instigator)
			{
				// States are keyed by the instigator, so the multi-count here means distinct
				// attackers.
				m_Achievement.SetState(Instigator.GetInstanceID(), m_Achievement.m_DamagedTime);
				m_Achievement.AddHistoricDamage(Mathf.Abs(EnergyDelta), m_Achievement.m_DamagedTime);
				
				if ((m_Achievement.m_DamagedMultiCount <= 1 || m_Achievement.GetStatesCount() >= m_Achievement.m_DamagedMultiCount) && 
					m_Achievement.m_DamagedContinuousTime < 0.0f)
				{
					float HistoTotal = m_Achievement.GetHistoricDamageTotal();
					SetDamagedAchievementProgress(HistoTotal);
				}
			}
		}
		else
		{
			SetDamagedAchievementProgress(m_Progress.Progress + Mathf.Abs (EnergyDelta));
		}
	}

	/// <summary>
	/// Called when a player dies - some achievements (losing) focus on damaged achievements
	/// </summary>
	/// <param name="DeadPlayer"></param>
	/// <param name="DeadPlayerNode"></param>
	/// <param name="RespawnTime"></param>
	private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		if (!ManagesAchievements() ||
			null == m_Achievement ||
			m_Progress.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted)
		{
			return;
		}
		
		// Reset kill achievements if applicable
		if (((m_Achievement.m_AchievementType == Achievement.AchievementType.Kill ) ||
			 (m_Achievement.m_AchievementType == Achievement.AchievementType.TeamKill)) &&
			(m_Achievement.m_KillCount > 0)  &&
			(m_Achievement.m_KillResetProgressOnDeath == true) &&
			(DeadPlayerNode != null) &&
			(m_PlayerNode == DeadPlayerNode))
		{
			// Only the dying player's own progress resets, and only for achievements configured to
			// reset on death.
			ResetProgress();
		}

		// Reset damage kill achievements if applicable
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Damage &&
			!Utilities.AreFloatsEqual(0.0f, m_Achievement.m_DamageCount) &&
			m_Achievement.m_DamageResetProgressOnDeath == true &&
			null != DeadPlayerNode &&
			m_PlayerNode == DeadPlayerNode)
		{
			ResetProgress();
			// Also restarts the continuous clock, so time accrued before death does not carry
			// over.
			m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
		}
		
		// Reset damaged kill achievements if applicable
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged &&
			!Utilities.AreFloatsEqual(0.0f, m_Achievement.m_DamagedCount) &&
			m_Achievement.m_DamagedResetProgressOnDeath == true &&
			null != DeadPlayerNode &&
			m_PlayerNode == DeadPlayerNode)
		{
			ResetProgress();
			m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
		}
	}

	private void OnDepotHealingBeginning(ref GameObject HealingGameObject, ref PlayerNode HealingPlayerNode)
	{
		// Reset damaged kill achievements if applicable
		if (ManagesAchievements() &&
			null != m_Achievement  &&
			m_Progress.Progress != QuavaVoAPIModels.UserOption.s_ProgressCompleted  &&
			m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged &&
			!Utilities.AreFloatsEqual(0.0f, m_Achievement.m_DamagedCount) &&
			m_Achievement.m_DamagedResetProgressOnDepotHealing == true &&
			null != HealingPlayerNode &&
			m_PlayerNode == HealingPlayerNode)
		{
			// Starting depot healing wipes Damaged progress when configured, the same way a death
			// does.
			ResetProgress();
			m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
		}
	}
	
	// Performs any updates to see if damage achievements (in terms of total damage) are reached for this frame
	private void UpdateDamageAchievement()
	{
		// Check to see if victims have been there long enough
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Damage &&
			!Utilities.AreFloatsEqual(0.0f, m_Achievement.m_DamageCount) && 
			m_Achievement.m_DamageContinuousTime >= 0.0f)
		{
			// The continuous clock runs only while at least m_DamageMultiCount states are live. It
			// drops to 0 as soon as fewer remain. Passing m_DamageContinuousTime sets progress to
			// the magnitude of m_DamageCount, which completes it.
			if (m_Achievement.GetStatesCount() < m_Achievement.m_DamageMultiCount)
			{
				if (m_Achievement.GetDamageContinuousTimeElapsed() > 0)
				{
					m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
				}
			}           
			else 
			{
				// Elapsed time is between 0 and time specified, so update
				m_Achievement.SetDamageContinuousTimeElapsed(m_Achievement.GetDamageContinuousTimeElapsed() + Time.deltaTime);
			}

			if (m_Achievement.GetDamageContinuousTimeElapsed() > m_Achievement.m_DamageContinuousTime)
			{
				SetDamageAchievementProgress(Mathf.Abs(m_Achievement.m_DamageCount));
				m_Achievement.SetDamageContinuousTimeElapsed(0.0f);
			}
		}
	}
	
	// Performs any updates to see if hit achievements are reached for this frame
	private void UpdateHitAchievement()
	{
		// Check to see if victims have been there long enough
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Hit &&
			m_Achievement.m_HitTime >= 0.0f &&
			null != m_Achievement.m_HitGroups &&
			m_Achievement.m_HitGroups.Length > 0 && 
			m_Achievement.m_HitVictimCount > 0)
		{
			// Do intersection of all HitGroups - any common victim IDs between ALL Hit Groups are considered complete
			List<int> VictimIDs = null;
			// A victim ID must appear in every non-null group; the result is the intersection
			// across groups.
			for (int GroupIndex = 0; GroupIndex < m_Achievement.m_HitGroups.Length; GroupIndex++)
			{
				Achievement.HitGroup CurrentGroup = m_Achievement.m_HitGroups[GroupIndex];
				if (null != CurrentGroup)
				{
					List<int> NewVictimIDs = CurrentGroup.GetVictimsForWhichSatisfied();
					VictimIDs = 
						(null != VictimIDs ?
						VictimIDs.Intersect (NewVictimIDs).ToList () : 
						NewVictimIDs);
				}
			}

			// Awards once at least m_HitVictimCount victims satisfy all groups. The hits are used
			// up by the award, so a repeatable achievement needs new hits to be awarded again.
			if (VictimIDs.Count >= m_Achievement.m_HitVictimCount)
			{
				DoAchievement();
				foreach (Achievement.HitGroup Group in m_Achievement.m_HitGroups)
				{
					Group.ClearStates();
				}
			}
		}
	}

	private void SetDamageAchievementProgress(float Progress)
	{
		m_Progress.Progress = Progress;
		// The target is the magnitude, so negative (gain) counts use the same comparison.
		if (m_Progress.Progress >= Mathf.Abs(m_Achievement.m_DamageCount))
		{
			DoAchievement();
		}
		else
		{
			SaveProgress();
		}
	}
	
	// Performs any updates to see if energy achievements are reached for this frame
	private void UpdateEnergyAchievement()
	{
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Energy &&
			m_Achievement.m_EnergyMinPercent > 0.0f &&
			m_Achievement.m_EnergyTime > 0.0f)
		{
			if (m_Achievement.GetEnergyTimeElapsed() >= 0)
			{
				// Time accrues only while the clock runs (elapsed of 0 or above). After an award
				// the clock returns to -1 and restarts only on the next qualifying energy event.
				m_Achievement.SetEnergyTimeElapsed(m_Achievement.GetEnergyTimeElapsed () + Time.deltaTime);
			}

			if (m_Achievement.GetEnergyTimeElapsed() > m_Achievement.m_EnergyTime)
			{
				m_Progress.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
				DoAchievement();
				m_Achievement.SetEnergyTimeElapsed(-1.0f);
			}
		}
	}

	private void UpdateDamagedAchievement()
	{
		// Check to see if victims have been there long enough
		if (m_Achievement.m_AchievementType == Achievement.AchievementType.Damaged &&
			!Utilities.AreFloatsEqual(0.0f, m_Achievement.m_DamagedCount) && 
			m_Achievement.m_DamagedContinuousTime >= 0.0f)
		{
			if (m_Achievement.GetStatesCount() < m_Achievement.m_DamagedMultiCount)
			{
				if (m_Achievement.GetDamagedContinuousTimeElapsed() > 0)
				{
					m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
				}
			}           
			else 
			{
				// Elapsed time is between 0 and time specified, so update
				m_Achievement.SetDamagedContinuousTimeElapsed(m_Achievement.GetDamagedContinuousTimeElapsed() + Time.deltaTime);
			}
			
			if (m_Achievement.GetDamagedContinuousTimeElapsed() > m_Achievement.m_DamagedContinuousTime)
			{
				SetDamagedAchievementProgress(Mathf.Abs(m_Achievement.m_DamagedCount));
				m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
			}
		}
	}
	
	public void SetDamagedAchievementProgress(float Progress)
	{
		m_Progress.Progress = Progress;
		if (m_Progress.Progress >= Mathf.Abs(m_Achievement.m_DamagedCount))
		{
			DoAchievement();
		}
		else
		{
			SaveProgress();
		}
	}

	/// <summary>
	/// Resets achievement progress and resets any in-the-air timing accrued values.
	/// </summary>
	/// <param name="AchievementID"></param>
	private void OnResetProgress(ref Constants.Achievements AchievementID)
	{
		if (ManagesAchievements() && 
			null != m_Achievement &&
			m_Achievement.m_OptionIndex == AchievementID)
		{	
			ResetProgress();
			// Only the Damaged continuous clock is cleared here.
			m_Achievement.SetDamagedContinuousTimeElapsed(0.0f);
		}
	}
	/// @}
}
