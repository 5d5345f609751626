/*
 * Grants a special achievement once projectiles from one family have killed victims that cover
 * every required kill-tag type. Awake picks the projectile to track, climbing to the root parent
 * if that option is set. While the component is enabled it listens for EnergyPoolDepleted on its
 * own GameObject. For each depletion whose projectile resolves to the tracked one, it asks the
 * victim for its kill tag and records any new tag type. Once every required type has been
 * recorded, the base trigger fires for the tracked projectile's originating object and player
 * node.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class AchievementTriggerSpecialProjectileKill : AchievementTriggerSpecial
{
    #region Member Variables

        /// <summary>
        /// If this array is empty, the first kill that reports a set tag is enough to trigger.
        /// </summary>
        public  KillTag.KillTagType[]       m_RequiredVictimKillTags            =   null;
        public  bool                        m_TrackUsingParentProjectile        =   true;
        private Projectile                  m_Projectile                        =   null;
        /// <summary>
        /// Distinct victim tag types seen so far; it is never cleared, so kills add up across
        /// events for the life of the component.
        /// </summary>
        private List<KillTag.KillTagType>   m_VictimKillTags                    =   new List<KillTag.KillTagType>();

    #endregion //Member Variables


    #region MonoBehaviour Methods

        public override void Awake()
        {
            base.Awake();
            m_Projectile    =   this.gameObject.GetComponent<Projectile>();
            if( null        !=  m_Projectile    &&
                m_TrackUsingParentProjectile)
            {
                // Walks to the root parent, so this projectile and any projectiles spawned beneath
                // its root share one tracking target.
                while(null  !=  m_Projectile.GetParentProjectile())
                {
                    m_Projectile    =   m_Projectile.GetParentProjectile();
                }
            }
        }
        public override void Start()
        {
            base.Start();
        }
        public override void OnEnable()
        {
            base.OnEnable();
            // Subscribed only while enabled, so a disabled component stops counting kills.
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(  this.gameObject, 
                                                                                    MsgKeys.EnergyPoolDepleted,
                                                                                    this.OnEnergyPoolDepleted);
        }
        public override void OnDisable()
        {
            base.OnDisable();
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(  this.gameObject, 
                                                                                        MsgKeys.EnergyPoolDepleted,
                                                                                        this.OnEnergyPoolDepleted);
        }

    #endregion //MonoBehaviour Methods


    #region Methods

        private void OnEnergyPoolDepleted(  ref GameObject Victim,
                                            ref GameObject Instigator,
                                            ref PlayerNode InstigatorPlayerNode,
                                            ref GameObject ProjectileGameObject)
        {
            if(null    ==   ProjectileGameObject)
            {
                return;
            }
            Projectile  projectile  =   ProjectileGameObject.GetComponent<Projectile>(); 
            if(null    ==   projectile)
            {
                return;
            }
            // Applies the same root walk to the incoming projectile, so both sides of the match
            // below are compared at root level.
            if(m_TrackUsingParentProjectile)
            {
                while(null  !=  projectile.GetParentProjectile())
                {
                    projectile  =   projectile.GetParentProjectile();
                }
            }
            // The instance-ID comparison limits counting to kills by the tracked projectile, or by
            // its whole family when parent tracking is on.
            if( !m_IsTriggered                              &&
                null                                        !=  m_Projectile                &&
                uLink.Network.isServerOrCellServer          &&
                null                                        !=  Victim                       &&
                null                                        !=  Instigator                   &&
                null                                        !=  InstigatorPlayerNode        &&
                m_Projectile.gameObject.GetInstanceID()     ==  projectile.gameObject.GetInstanceID())
            {
                KillTag.KillTagType     victimKillTagType       =   KillTag.KillTagType.Unset;
                KillTag.KillTagSubType  victimKillTagSubType    =   KillTag.KillTagSubType.Unset;
                // Responders on the victim fill both values by ref; if none answer, the type stays
                // Unset and the kill is ignored.
                Messenger<KillTag.KillTagType, KillTag.KillTagSubType>.Broadcast(Victim, "GetKillTagType", ref victimKillTagType, ref victimKillTagSubType);
                // Repeated tag types are skipped, so the requirement check reruns only when a new
                // type arrives. For example, with required {A, B}, kills tagged A, A, B trigger on
                // the third kill.
                if( KillTag.KillTagType.Unset   !=  victimKillTagType   &&
                    false                       ==  m_VictimKillTags.Contains(victimKillTagType))
                {
                    m_VictimKillTags.Add(victimKillTagType);
                    bool everythingFound    =   true;
                    foreach(KillTag.KillTagType requiredKillTag in m_RequiredVictimKillTags)
                    {
                        if(false == m_VictimKillTags.Contains(requiredKillTag))
                        {
                            everythingFound =   false;
                            break;
                        }
                    }
                    if(everythingFound)
                    {
                        // Credit goes to the tracked projectile's originator, not to the
                        // Instigator passed with the message.
                        TriggerAchievement(m_Projectile.GetOriginatingGameObject(), m_Projectile.GetOriginatingPlayerNode());
                    }
                }
            }
        }
    #endregion //Methods    
}
