/*
 * Base component for one-shot special achievements. Subclasses detect their own condition and call
 * TriggerAchievement. On a server or cell server, that call broadcasts the configured achievement
 * ID as "AchieveSpecial" to the listener that the target's player node returns for the target
 * object. The empty virtual Unity callbacks let subclasses override them and call base in a
 * uniform way.
 */
using UnityEngine;

public class AchievementTriggerSpecial : MonoBehaviour
{
    #region Member Variables

        public Constants.Achievements   m_AchievementID;
        protected bool                  m_IsTriggered   =   false;

    #endregion //Member Variables


    #region MonoBehaviour Methods

        public virtual void Awake()
        {
        }
        public virtual void Start()
        {
        }
        public virtual void OnEnable()
        {
        }
        public virtual void OnDisable()
        {
        }
        public virtual void Update()
        {
        }

    #endregion //MonoBehaviour Methods


    #region Methods

        protected void TriggerAchievement(GameObject TargetGameObject, PlayerNode TargetPlayerNode)
        {
            if(uLink.Network.isServerOrCellServer)
            {
                if( !m_IsTriggered      &&
                    null != TargetGameObject   &&
                    null != TargetPlayerNode )
                {
                    //Tell target
                    Constants.Achievements achievementID    =   m_AchievementID;
                    // The ID is copied into a local because Broadcast takes it by ref.
                    Messenger<Constants.Achievements>.Broadcast(    TargetPlayerNode.Achievements.GetListener(TargetGameObject),
                                                                    "AchieveSpecial",
                                                                    ref achievementID);

                    // Latches the component, so later calls do nothing; nothing shown here resets
                    // the flag.
                    m_IsTriggered   =   true;
                }
            }
        }

    #endregion //Methods
}
