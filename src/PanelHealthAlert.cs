using UnityEngine;

/// <summary>
/// Pulses a low-energy warning for one pool type of the local player. Once the match ends it stays
/// off.
/// </summary>
public class PanelHealthAlert : MonoBehaviour
{
   public PulseColor m_PulseEffect;
   public PulseColor[] m_AdditionalPulseEffects;
   public EnergyPool.Type m_EnergyType;
   public float m_PercentToDisplay = 0.3F;//30% of the maximum pool amount

   protected bool m_MatchOver;

   /// <summary>
   /// The effects start inactive, so nothing pulses before the first energy update turns them on.
   /// </summary>
   void Awake()
   {
      if (null != m_PulseEffect)
      {
         // Start the effect off as being disabled
         m_PulseEffect.gameObject.SetActive(false);
      }

      if (m_AdditionalPulseEffects != null && m_AdditionalPulseEffects.Length > 0)
      {
         foreach (PulseColor colorEffect in m_AdditionalPulseEffects)
         {
            colorEffect.gameObject.SetActive(false);
         }
      }
   }

   void OnEnable()
   {
      // When the player's energy pool changes, update the alert gui
      Messenger<EnergyPool.Type, float, float>.AddListener(gameObject, "LocalPlayerEnergyAltered", OnPlayerEnergyAltered);
      // When the player dies, disable the right alert
      Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);

      Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
      Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
      Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
   }

   void OnDisable()
   {
      // Remove the listener.
      Messenger<EnergyPool.Type, float, float>.RemoveListener(gameObject, "LocalPlayerEnergyAltered", OnPlayerEnergyAltered);
      Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
      Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
      Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
      Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
   }

   protected void OnPlayerEnergyAltered(ref EnergyPool.Type EnergyType, ref float CurEnergy, ref float MaxEnergy)
   {
      // Each instance watches a single pool type. After the match ends no update can switch an
      // alert back on.
      if (null == m_PulseEffect || m_MatchOver || EnergyType != m_EnergyType)
      {
         return;
      }

      // If MaxEnergy is zero, percent is infinity or NaN. Both fail the checks below, so the alert
      // goes off.
      float percent = CurEnergy / MaxEnergy;
      // An empty pool does not count as low, so the alert stops at zero. Example: 25 of 100 gives
      // 0.25, which is below 0.3, so it pulses; 0 of 100 does not.
      bool belowPercent = percent > 0.0F && percent < m_PercentToDisplay;

      // This runs on every change, so rising back above the threshold stops the pulse.
      EnableAlert(belowPercent);

      // If we are in the tutorial, we might need to tell it's manager whether we are low on health or mana
      bool inTutorialMode = TutorialManager.IsTutorialActive();

      // This broadcasts again on every energy change while the pool stays low.
      if (inTutorialMode && belowPercent)
      {
         if (m_EnergyType == EnergyPool.Type.MANA)
         {
            Messenger.BroadcastToAllListeners("TutorialManaLow");
         }
         else if(m_EnergyType == EnergyPool.Type.HEALTH)
         {
            Messenger.BroadcastToAllListeners("TutorialHealthLow");
         }
      }
   }

   protected void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
   {
      if (null != m_PulseEffect && DeadPlayerNode != null && DeadPlayerNode.m_IsMe)
      {
         // Disables the health and mana alerts. The PlayerNode.m_Alive state will cause both of these to work properly 
         EnableAlert(false);
      }
   }

   void OnMatchOver()
   {
      if (null != m_PulseEffect)
      {
         EnableAlert(false);
      }
      // The flag is set after the alerts are stopped. Later energy updates are then ignored by the
      // check at the top of OnPlayerEnergyAltered.
      m_MatchOver = true;
   }

   /// <summary>
   /// Either end-of-match display message ends the alerts, so whichever message arrives first stops
   /// them.
   /// </summary>
   void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
   {
      OnMatchOver();
   }

   void OnDisplayMatchEndScoreboard(ref string PlayerStatsString, ref string Gamedata)
   {
      OnMatchOver();
   }

   /// <summary>
   /// Callers check m_PulseEffect for null first, because this method does not.
   /// </summary>
   protected void EnableAlert(bool enable)
   {
      EnableAlertForSpecificEffect(m_PulseEffect, enable);

      // In the case of mana pool, we have an additional pulse that represents the full proximity that spawned items need to be from the player
      if (m_AdditionalPulseEffects != null && m_AdditionalPulseEffects.Length > 0)
      {
         foreach (PulseColor pulse in m_AdditionalPulseEffects)
         {
            EnableAlertForSpecificEffect(pulse, enable);
         }
      }
   }
   protected void EnableAlertForSpecificEffect(PulseColor PulseEffect, bool enable)
   {
      // Start pulsing, or stop pulsing and ease out
      if (enable)
      {
         // The object must be active before starting, since Awake deactivated it. Stopping leaves
         // it active so StopEffect can ease the pulse out.
         PulseEffect.gameObject.SetActive(true);
         PulseEffect.StartEffect();
      }
      else
      {
         PulseEffect.StopEffect(true);
      }
   }
}
