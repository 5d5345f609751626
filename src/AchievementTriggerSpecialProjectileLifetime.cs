/*
 * Grants a special achievement once the projectile carrying this component has lived for
 * m_Lifetime seconds. Awake builds a timer for that duration, and Start resets it. On the server,
 * Update advances the timer until it elapses and then triggers for the projectile's originating
 * object and player node.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class AchievementTriggerSpecialProjectileLifetime : AchievementTriggerSpecial
{
    #region Member Variables

        public  float   m_Lifetime          =   1.0f;

        private Projectile  m_Projectile    =   null;
        private Timer       m_LifetimeTimer =   null;

    #endregion //Member Variables


    #region MonoBehaviour Methods

        public override void Awake()
        {
            base.Awake();
            m_Projectile    =   this.gameObject.GetComponent<Projectile>();
            // Clamped to a small positive floor, so a zero or negative setting still yields a
            // timer with a nonzero duration.
            m_Lifetime      =   Mathf.Max(m_Lifetime, 0.0001f); 
            m_LifetimeTimer =   new Timer(m_Lifetime, true);
        }
        public override void Start()
        {
            base.Start();
            m_LifetimeTimer.Reset();
        }
        public override void Update()
        {
            base.Update();
            // After triggering, or once the timer is no longer running, the timer stops being
            // advanced.
            if( !m_IsTriggered                              &&
                null                                        !=  m_Projectile &&
                uLink.Network.isServerOrCellServer          &&
                true                                        ==  m_LifetimeTimer.GetIsRunning(false))
            {
                m_LifetimeTimer.Update(Time.deltaTime);
                if(m_LifetimeTimer.GetIsElapsed())
                {
                    TriggerAchievement(m_Projectile.GetOriginatingGameObject(), m_Projectile.GetOriginatingPlayerNode());
                }
            }
        }

    #endregion //MonoBehaviour Methods    
}
