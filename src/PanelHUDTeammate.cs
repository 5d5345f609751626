/*
 * Fills one teammate slot with the local-team player whose team index equals m_Index. Start reads
 * the team and hides every child renderer. A frame later it looks the player up in the
 * GetPlayerList result. Added-player and stats messages for the same team and index refresh the
 * slot, and a team change repeats the lookup. UpdateFromPlayer stores the node it shows, and the
 * death, disconnect and level handlers act only on that same node. While the player has no spawned
 * object, a coroutine counts down the respawn time every frame.
 */
using System.Collections;
using UnityEngine;

public class PanelHUDTeammate : MonoBehaviour
{
   /// <summary>
   /// Compared, together with the local team ID, against each node's m_TeamIndex to pick this
   /// slot's player.
   /// </summary>
   public int              m_Index;
   public WebUIImage        m_IconWeb;
   public SpriteText       m_PlayerLevel;
   public SpriteText       m_PlayerName;
   public EnergyKeeper     m_HealthMonitor;
   public EnergyKeeper     m_ManaMonitor;
   public GameObject       m_DeadState;
   public SpriteText       m_RespawnTimer;
   public GameObject       m_DisconnectedState;
   public AudioEmitter     m_DisconnectedTeammateAudioSound;

   protected GameObject    m_IconInstance;      
   /// <summary>
   /// -1 until the GetLocalTeam query or a SetLocalTeam message supplies the team.
   /// </summary>
   protected int           m_LocalTeamID = -1;
   
   /// <summary>
   /// Last node passed to UpdateFromPlayer. The death, disconnect and level handlers and the
   /// respawn countdown compare against this node or read from it.
   /// </summary>
   protected PlayerNode m_MonitorNode = null;
   /// <summary>
   /// Blocks a second MonitorRespawnTimer from starting while one runs; the coroutine sets it when
   /// it starts and clears it when it ends.
   /// </summary>
   protected bool m_MonitoringRespawn = false;

   protected MasteryKeeper[] m_MasteryKeepers;

   private void Awake()
   {
      // Gathered once here so UpdateFromPlayer can pass each node to every MasteryKeeper on this
      // object; Unity returns an empty array when there are none.
      m_MasteryKeepers = GetComponents<MasteryKeeper>();
   }

   void OnEnable()
   {
      if( null != m_RespawnTimer )
      {
         // The timer starts hidden. UpdateFromPlayer carries this hidden state into its dead
         // branch, so the timer stays hidden until the countdown shows it.
         m_RespawnTimer.Hide( true );
      }

      Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
      Messenger<PlayerNode>.AddListener(gameObject, "AddedPlayer", OnAddedPlayer);
      Messenger<PlayerNode>.AddListener(gameObject, "UpdatePlayerStats", OnUpdatePlayerStats);
      Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied); 
      Messenger<PlayerNode>.AddListener(gameObject, "PlayerDisconnected", OnPlayerDisconnectedMessage);
      Messenger<PlayerNode>.AddListener(gameObject, "PlayerLevelAltered", OnPlayerLevelAltered);
   }

   void OnDisable()
   {
      Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
      Messenger<PlayerNode>.RemoveListener(gameObject, "AddedPlayer", OnAddedPlayer);
      Messenger<PlayerNode>.RemoveListener(gameObject, "UpdatePlayerStats", OnUpdatePlayerStats);
      Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
      Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerDisconnected", OnPlayerDisconnectedMessage);
      Messenger<PlayerNode>.RemoveListener(gameObject, "PlayerLevelAltered", OnPlayerLevelAltered);

      // If the behavior is disabled, make sure we don't restart when we enable it, as things might not be around anymore
      m_MonitoringRespawn = false;
   }

   void Start()
   {
      // Get current team
      Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);

      StartCoroutine("HideAllConditionally");
   }

   IEnumerator HideAllConditionally()
   {
      if (null == m_IconInstance)
      {
         SetAllVisible(false);
         // wait for this to be needed for popup speed
         yield return null;
         // failsafe incase of race condition (this has happened in the past with popup speed outruning this line)
         SetAllVisible(false);
         // The lookup runs after the second hide, so a slot with a matching player becomes visible
         // again through UpdateFromPlayer, while an empty slot stays hidden.
         FetchCurrentPlayer();
      }
   }

   void SetAllVisible(bool visible)
   {
      // Only renderers on active objects are found, so children switched off with SetActive, such
      // as the dead overlay, keep their own state.
      Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
      foreach (Renderer render in renderers)
      {
         render.enabled = visible;
      }
   }

   void OnSetLocalTeam(ref int localTeam)
   {
      if (m_LocalTeamID != localTeam)
      {
         m_LocalTeamID = localTeam;
         // Clears the old team's slot content before looking up the player for the new team.
         DestroyIcon();
         FetchCurrentPlayer();
      }
   }

   void FetchCurrentPlayer()
   {
      ArrayList playerStats = null;
      Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref playerStats);
      if( playerStats == null )
      {
         return;
      }
      // The first node matching both team and index wins; if none matches, the slot keeps whatever
      // it showed before.
      foreach (PlayerNode node in playerStats)
      {
         /// is this for us?
         if (node.Metrics.Team == m_LocalTeamID && node.m_TeamIndex == m_Index)
         {
            /// yep!, update the player information
            UpdateFromPlayer(node);
            break;
         }
      }
   }

   void OnAddedPlayer(ref PlayerNode node)
   {
      if (node.Metrics.Team == m_LocalTeamID && node.m_TeamIndex == m_Index)
      {
         UpdateFromPlayer(node);
      }
   }

   void OnUpdatePlayerStats(ref PlayerNode node )
   {
      /// is this for us?
      if (node.Metrics.Team == m_LocalTeamID && node.m_TeamIndex == m_Index)
      {
         UpdateFromPlayer(node);
      }
   }

   void UpdateFromPlayer(PlayerNode node)
   {
      m_MonitorNode = node;
      // Read before anything changes, and a missing timer counts as hidden. The dead branch reuses
      // this value, so a countdown already on screen stays shown and a hidden one stays hidden.
      bool wasHiding = ( null != m_RespawnTimer ) ? m_RespawnTimer.IsHidden() : true;
      /// make it visible
      SetAllVisible(true);
      /// update name
      if (null != m_PlayerName && m_PlayerName.Text != node.Metrics.Handle)
      {
         m_PlayerName.Text = node.Metrics.Handle;
      }
      /// update level
      if (null != m_PlayerLevel && m_PlayerLevel.Text != node.Metrics.Level.ToString())
      {
         m_PlayerLevel.Text = node.Metrics.Level.ToString();
      }

      foreach( MasteryKeeper curKeeper in m_MasteryKeepers )
      {
         curKeeper.SetFromPlayerNode( node );
      }

      /// I am not dead
      if (null != node.m_SpawnedObject && null != node.m_SpawnedObject.m_ShipInstance)
      {
         GameObject shipObject = node.m_SpawnedObject.m_ShipInstance.gameObject;
         // find out out health
         if (null != m_HealthMonitor)
         {
            m_HealthMonitor.MonitorObject(shipObject);
         }
         // find out out mana
         if (null != m_ManaMonitor)
         {
            m_ManaMonitor.MonitorObject(shipObject);
         }
         //stop showing stuff
         if (null != m_DeadState)
         {
            m_DeadState.SetActive(false);
         }
         // remove the timer
         if (null != m_RespawnTimer)
         {
            m_RespawnTimer.Hide(true);
         }
      }
      //else: I am dead
      else
      {
         // start showing stuff
         if (null != m_DeadState)
         {
            // The dead overlay is hidden only when the player is disconnected and a separate
            // disconnected overlay exists to show instead.
            m_DeadState.SetActive(!node.IsDisconnected() || null == m_DisconnectedState);
         }
         // show the timer
         if (null != m_RespawnTimer)
         {
            m_RespawnTimer.Hide( wasHiding );
         }
         // Starts the countdown at most once; m_MonitoringRespawn stays true until the coroutine
         // finishes.
         if( null != m_RespawnTimer && !m_MonitoringRespawn )
         {
            StartCoroutine( MonitorRespawnTimer() );
         }
      }

      if (null != m_DisconnectedState)
      {
         m_DisconnectedState.SetActive(node.IsDisconnected());
      }

      // load the icon
      if (null != m_IconWeb)
      {
         QuavaVoAPIModels.Option option = null;
         // The icon loads only when the ship option ID resolves to an option; otherwise the
         // previous image stays.
         if (EndGamesAPIUtilities.GetOption(node.Metrics.ShipOptionID, out option))
         {
            m_IconWeb.LoadImage(option.ThumbnailUrl);
         }
      }
   }

   void DestroyIcon()
   {
      if ( null != m_IconInstance )
      {
         Destroy( m_IconInstance );
         m_IconInstance = null;
      }
   }

   void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
   {
      // is it the player for this panel?
      if (null != m_MonitorNode && m_MonitorNode == DeadPlayerNode)
      {
         // start showing stuff
         if (null != m_DeadState)
         {
            m_DeadState.SetActive(!m_MonitorNode.IsDisconnected() || null == m_DisconnectedState);
         }

         if (null != m_DisconnectedState)
         {
            m_DisconnectedState.SetActive( m_MonitorNode.IsDisconnected() );
         }

         // show the timer
         if( null != m_RespawnTimer && !m_MonitoringRespawn )
         {
            StartCoroutine( MonitorRespawnTimer() );
         }
      }
   }

   void OnPlayerDisconnectedMessage(ref PlayerNode DisconnectedPlayer)
   {
      // is it the player for this panel?
      if (null != m_MonitorNode && m_MonitorNode == DisconnectedPlayer)
      {
         if (null != m_DeadState)
         {
            // The dead overlay stays on only when there is no disconnected overlay to take its
            // place.
            m_DeadState.SetActive(null == m_DisconnectedState);
         }

         if (null != m_DisconnectedState)
         {
            m_DisconnectedState.SetActive( true );
         }

         if (null != m_DisconnectedTeammateAudioSound)
         {
            m_DisconnectedTeammateAudioSound.Play();
         }
      }
   }
   void OnPlayerLevelAltered(ref PlayerNode node)
   {
      /// is it the player for this panel?
      if (null != m_MonitorNode && node == m_MonitorNode)
      {
         /// update level
         if (null != m_PlayerLevel && m_PlayerLevel.Text != node.Metrics.Level.ToString())
         {
            m_PlayerLevel.Text = node.Metrics.Level.ToString();
         }
      }
   }

   IEnumerator MonitorRespawnTimer()
   {
      m_MonitoringRespawn = true;
      yield return null;// wait to ensure timers are accurate
      // while don't have a live spawned item and not disconnected
      while (null != m_MonitorNode && null == m_MonitorNode.m_SpawnedObject && !m_MonitorNode.IsDisconnected())
      {
         // Whole seconds left, rounded to the nearest. With a ready time of 12.6 and Time.time at
         // 10.0 this gives 3, and at 12.9 it still gives 0. From 13.2 on it gives -1 or less,
         // which hides the timer.
         int diff = Mathf.RoundToInt(m_MonitorNode.m_ReadyForRespawnTime - Time.time);
         if (diff < 0)
         {
            if (null != m_RespawnTimer && !m_RespawnTimer.IsHidden())
            {
               m_RespawnTimer.Hide(true);
            }
         }
         else
         {
            // show the timer
            if (null != m_RespawnTimer && m_RespawnTimer.IsHidden())
            {
               m_RespawnTimer.Hide(false);
            }
            // update the time
            if (null != m_RespawnTimer && m_RespawnTimer.Text != diff.ToString())
            {
               // The text is rewritten only when the second count changes, not on every frame.
               Utilities.UpdateTextOnParentAndChildren(m_RespawnTimer, diff.ToString());
            }
         }

          // Checked again every frame. The loop ends once the node gains a spawned object,
          // disconnects or becomes null.
          yield return null;
       }

       // hide the timer - just in case
       m_RespawnTimer.Hide( true );
       // Cleared so a later death or stats update can start a new countdown.
       m_MonitoringRespawn = false;
   }
}
