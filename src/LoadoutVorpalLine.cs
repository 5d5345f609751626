/*
 * Adds a timed firing window to the launcher. DoActualFire opens the window, restarts the duration
 * timer and broadcasts SuperThrust to the owner; Update closes it when the timer elapses, and
 * CeaseFire clears the state and broadcasts SuperThrust again. CanFire refuses while the window is
 * open. On the server it counts kills credited to this loadout's projectile prefab in
 * m_SuccessiveKills, which resets when the window closes.
 */
using UnityEngine;

public class LoadoutVorpalLine : LoadoutLauncher
{
    public float m_TempAfterburnerThrustMultiplier;
    public float m_TempMaxSpeed;
    public float m_Duration;
    public int m_LineEmUpAchievementKillCount = 3;

    protected bool m_IsFiring = false;
    protected Timer m_DurationTimer;

    private int m_SuccessiveKills = 0;

    protected override void Init()
    {
        m_IsFiring = false;
        // The timer is built from m_Duration in Init, so changing m_Duration later has no effect
        // until Init runs again.
        m_DurationTimer = new Timer(m_Duration, true);
        m_SuccessiveKills = 0;

        base.Init();
    }

    public override void OnDisable()
    {
        if (m_IsFiring)
        {
            // Closes an open window before disabling so the owner still gets the closing
            // SuperThrust message.
            CeaseFire();
        }

        base.OnDisable();
    }

    public override void Update()
    {
        base.Update();

        if (m_IsFiring)
        {
            m_DurationTimer.Update(Time.deltaTime);
            if (m_DurationTimer.GetIsElapsed())
            {
                CeaseFire();
            }
        }
    }

    public bool GetIsFiring()
    {
        return m_IsFiring;
    }

    protected override bool CanFire()
    {
        //we can't fire if we are already firing
        if (m_IsFiring)
        {
            return false;
        }

        return base.CanFire();
    }

    public override void DoActualFire()
    {
        m_IsFiring = true;

        SendSuperThrustMessage();

        m_DurationTimer.Reset();
        base.DoActualFire();
    }

    protected override void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
    {
        // Server only; ignores the depletion of this loadout's own object and needs an instigator,
        // a player node and a killing projectile.
        if (uLink.Network.isServerOrCellServer && null != m_ProjectilePrefab && m_LineEmUpAchievementKillCount > 0
            && null != DepletedGameObject && DepletedGameObject.GetInstanceID() != gameObject.GetInstanceID()
            && null != Instigator && InstigatorPlayerNode != null && null != Projectile)
        {
            Projectile enemyProjectile = DepletedGameObject.GetComponent<Projectile>();

            //if it's a player, we don't need the projectile, just the instigator
            if (null == enemyProjectile)
            {
                // A kill counts when this object is the instigator or the instigating player node
                // is the owner's, and the killing projectile was made from m_ProjectilePrefab;
                // depleted projectiles are never counted.
                if (null != Instigator && Instigator.GetInstanceID() == gameObject.GetInstanceID() || InstigatorPlayerNode != null && (object)InstigatorPlayerNode == (object)m_OwnerPlayerNode)
                {
                    Projectile projectileComponent = Projectile.GetComponent<Projectile>();
                    if (null != projectileComponent && projectileComponent.GetMyPrefab().GetInstanceID() == m_ProjectilePrefab.gameObject.GetInstanceID())
                    {
                        ++m_SuccessiveKills;
                    }
                }
            }
        }

        base.OnEnergyPoolDepleted(ref DepletedGameObject, ref Instigator, ref InstigatorPlayerNode, ref Projectile);
    }

    protected virtual void CeaseFire()
    {
        m_IsFiring = false;
        m_SuccessiveKills = 0;
        SendSuperThrustMessage();
    }

    private void SendSuperThrustMessage()
    {
        if (null != m_Owner)
        {
            LoadoutVorpalLine thisLoadout = this;
            // The same message is sent when the window opens and when it closes, and m_IsFiring is
            // already updated each time.
            Messenger<LoadoutVorpalLine>.Broadcast(m_Owner, "SuperThrust", ref thisLoadout, true);
        }
    }
}
