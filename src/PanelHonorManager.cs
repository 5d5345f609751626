/*
 * Shows an honor panel for one other player and sends the honor that player is given. A
 * BringInHonorPanel message moves this object to the given height, stores the target account ID
 * and brings in either the teammate or the opponent panel. Each honor handler then broadcasts a
 * request with that account, the current match ID and a reason, and closes both panels. Panels go
 * through a UIPanelManager on the same object when one exists; otherwise they are driven directly.
 */
using UnityEngine;

public class PanelHonorManager : MonoBehaviour
{
   public UIPanel m_PanelHonorOpponent;
   public UIPanel m_PanelHonorTeammate;

   /// <summary>
   /// -1 until the first BringInHonorPanel message, and each later message replaces it.
   /// </summary>
   protected long m_EndAccountID = -1;
   protected UIPanelManager m_PanelManager;

   private void Awake()
   {
      // May be null, in which case BringInPanel and DismissPanel call the panel's own BringIn and
      // Dismiss.
      m_PanelManager = GetComponent<UIPanelManager>();
   }

   private void OnEnable()
   {
      Messenger<long, bool, float>.AddListener(gameObject, "BringInHonorPanel", OnBringInHonorPanel);
      Messenger.AddListener(gameObject, "DismissHonorPanel", OnDismissHonorPanel);
   }

   private void OnDisable()
   {
      Messenger<long, bool, float>.RemoveListener(gameObject, "BringInHonorPanel", OnBringInHonorPanel);
      Messenger.RemoveListener(gameObject, "DismissHonorPanel", OnDismissHonorPanel);
   }

   void OnBringInHonorPanel(ref long EndAccountID, ref bool IsTeammate, ref float PanelHeight)
   {
      // Set our height to the requested height
      Vector3 newPos = transform.position;
      // Only the world-space y changes; x and z are kept.
      newPos.y = PanelHeight;
      transform.position = newPos;

      m_EndAccountID = EndAccountID;
      BringInPanel((IsTeammate) ? m_PanelHonorTeammate : m_PanelHonorOpponent);
   }

   void OnDismissHonorPanel()
   {
      // Close any open honor panels
      DismissPanel(m_PanelHonorTeammate);
      DismissPanel(m_PanelHonorOpponent);
   }

   void BringInPanel(UIPanel panel)
   {
      if (null != panel)
      {
         if (null != m_PanelManager)
         {
            m_PanelManager.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
         }
         else
         {
            panel.BringIn();
         }
      }
   }

   void DismissPanel(UIPanel panel)
   {
      if (null == panel)
      {
         return;
      }

      if (null != m_PanelManager)
      {
         // With a manager, a panel is dismissed only when it is the manager's current panel,
         // matched by name. Calling this for both panels therefore closes at most the one on
         // screen.
         if (null != m_PanelManager.CurrentPanel && m_PanelManager.CurrentPanel.name == panel.name)
         {
            m_PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
         }
      }
      else
      {
         panel.Dismiss();
      }
   }

   void HonorFriendly()
   {
      // The reason is cast into a local because a ref argument must be a variable; the stored
      // account ID and the static match ID are passed by ref the same way.
      int honorReason = (int)Constants.Options.HonorFriendly;
      Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honorReason);
      OnDismissHonorPanel();
   }

   void HonorHelpful()
   {
      int honorReason = (int)Constants.Options.HonorHelpful;
      Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honorReason);
      OnDismissHonorPanel();
   }

   void HonorOpponent()
   {
      int honorReason = (int)Constants.Options.HonorOpponent;
      Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honorReason);
      OnDismissHonorPanel();
   }

   void HonorTeamwork()
   {
      int honorReason = (int)Constants.Options.HonorTeamwork;
      Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref m_EndAccountID, ref MetricsAPI.s_MatchID, ref honorReason);
      OnDismissHonorPanel();
   }

   void DismissHonor()
   {
      OnDismissHonorPanel();
   }
}
