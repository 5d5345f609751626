/*
 * Shows the local team's kill and death totals on two sprite texts. The team ID comes from a
 * GetLocalTeam query in Start or a later SetLocalTeam message, and either one triggers a full
 * recount from the list that GetPlayerList listeners fill. Stats-string updates hand their list
 * straight to the recount. Per-player kill and death changes cause a recount only in offline mode,
 * and only when the change can feed a shown total.
 */
using System.Collections;
using UnityEngine;

public class PanelHUDTeam : MonoBehaviour
{
   public enum CountMethod
   {
      PLAYER_ON_PLAYER,
      ALL
   }
   public SpriteText   m_TeamDeathCount;
   public SpriteText   m_TeamKillCount;
   /// <summary>
   /// With no initializer this defaults to PLAYER_ON_PLAYER, the enum's first value.
   /// </summary>
   public CountMethod  m_KillCountMethod;
   public CountMethod  m_DeathCountMethod = CountMethod.ALL;

   /// <summary>
   /// Used for both totals; with D2, 7 is shown as 07 and 123 stays 123.
   /// </summary>
   public string m_FormatSpecifier = "D2";
      
   /// <summary>
   /// -1 means no team is known yet, and Start then skips the first recount.
   /// </summary>
   protected int       m_LocalTeamID = -1;

   void OnEnable()
   {
      /// Message telling us which team we are on
      Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
      Messenger<PlayerNode>.AddListener(gameObject, "PlayerNumKillsAltered", OnPlayerNumKillsAltered);
      Messenger<PlayerNode>.AddListener(gameObject, "PlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
      Messenger<ArrayList>.AddListener(gameObject, "ProcessedUpdatedStatsString", OnProcessedUpdatedStatsString);
   }

   void OnDisable()
   {
      Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
      Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerNumKillsAltered", OnPlayerNumKillsAltered);
      Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerNumDeathsAltered", OnPlayerNumDeathsAltered);
      Messenger<ArrayList>.RemoveListener(gameObject, "ProcessedUpdatedStatsString", OnProcessedUpdatedStatsString);
   }

   void Start()
   {
      /// find out which team we are on
      Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);

      /// if we have a valid team, then do the refresh
      if (m_LocalTeamID != -1)
      {
         RefreshScoreFromScratch();
      }
   }

   void OnSetLocalTeam(ref int localTeam)
   {
      if (m_LocalTeamID == localTeam)
      {
         return;
      }

      m_LocalTeamID = localTeam;
      RefreshScoreFromScratch();
   }

   /// <summary>
   /// If no listener fills the list, it stays null and the shown totals are left as they were.
   /// </summary>
   void RefreshScoreFromScratch()
   {
      ArrayList playerStats = null;
      Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref playerStats);
      if (playerStats != null)
      {
         RefreshScoreFromList(playerStats);
      }
   }

   void RefreshScoreFromList(ArrayList PlayerStats)
   {
      if (PlayerStats == null)
      {
         return;
      }
      int killsForTeam = 0;
      int deathsForTeam = 0;
      // Own-team nodes feed kills under PLAYER_ON_PLAYER and deaths under ALL; other nodes feed
      // kills under ALL (their deaths) and deaths under PLAYER_ON_PLAYER (their player kills).
      // With the defaults, two teammates with 3 and 4 player kills give a kill total of 7, and the
      // deaths of those same teammates add up to the death total.
      foreach (PlayerNode node in PlayerStats)
      {
         // Find Team Player Kills
         if (node.Metrics.Team == m_LocalTeamID)
         {
            if (m_KillCountMethod == CountMethod.PLAYER_ON_PLAYER)
            {
               killsForTeam += node.Metrics.Totals.GetKills(Stats.OpponentType.Player);
            }
            if (m_DeathCountMethod == CountMethod.ALL)
            {
               deathsForTeam += node.Metrics.Totals.TotalDeaths;
            }
         }
         else
         {
            if (m_KillCountMethod == CountMethod.ALL)
            {
               killsForTeam += node.Metrics.Totals.TotalDeaths;
            }
            if (m_DeathCountMethod == CountMethod.PLAYER_ON_PLAYER)
            {
               deathsForTeam += node.Metrics.Totals.GetKills(Stats.OpponentType.Player);
            }
         }
      }

      // Update the score text
      if (null != m_TeamKillCount && m_TeamKillCount.Text != killsForTeam.ToString())
      {
         Utilities.UpdateTextOnParentAndChildren(m_TeamKillCount, killsForTeam.ToString(m_FormatSpecifier));
      }

      // Update the score text
      if (null != m_TeamDeathCount && m_TeamDeathCount.Text != deathsForTeam.ToString())
      {
         Utilities.UpdateTextOnParentAndChildren(m_TeamDeathCount, deathsForTeam.ToString(m_FormatSpecifier));
      }
   }

   void OnPlayerNumKillsAltered(ref PlayerNode node)
   {
      // only care about offline mode
      if (!OfflineManager.IsOfflineMode())
      {
         return;
      }
      // only care about opponents when their player kills count as our deaths
      if (node.Metrics.Team != m_LocalTeamID && m_DeathCountMethod != CountMethod.PLAYER_ON_PLAYER)
      {
         return;
      }
      // only care if we count ourselves
      if (m_KillCountMethod != CountMethod.PLAYER_ON_PLAYER && m_DeathCountMethod != CountMethod.PLAYER_ON_PLAYER)
      {
         return;
      }

      // Reached only in offline mode, when at least one total is counted PLAYER_ON_PLAYER and, for
      // an opponent's change, when deaths are counted that way.
      RefreshScoreFromScratch();
   }

   void OnPlayerNumDeathsAltered(ref PlayerNode node)
   {
      // only care about offline mode
      if (!OfflineManager.IsOfflineMode())
      {
         return;
      }
      // only care about opponents when their deaths count as our kills
      if (node.Metrics.Team != m_LocalTeamID && m_KillCountMethod != CountMethod.ALL)
      {
         return;
      }
      // only care if we count ourselves
      if (m_KillCountMethod != CountMethod.ALL && m_DeathCountMethod != CountMethod.ALL)
      {
         return;
      }

      // Reached only in offline mode, when at least one total is counted ALL and, for an
      // opponent's death, when kills are counted ALL.
      RefreshScoreFromScratch();
   }

   void OnProcessedUpdatedStatsString(ref ArrayList PlayerStats)
   {
      // The supplied list is used as is, without a new GetPlayerList query; a null list is ignored
      // by RefreshScoreFromList.
      RefreshScoreFromList(PlayerStats);
   }
}
