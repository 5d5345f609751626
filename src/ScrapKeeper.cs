/*
 * Animates the local player's cargo and deposited-scrap readouts. Two message handlers store a new
 * target and start a repeating update. That update moves linearly from the last settled value
 * toward the target over m_TimeToFill seconds and writes the result to whichever gauges and
 * progress bars are assigned. Cargo and deposit each keep their own settled value, target,
 * difference, start time and repeating invoke, so the two animations run independently.
 */
using UnityEngine;

public class ScrapKeeper : MonoBehaviour
{
    public UIGaugeNumber m_CargoUIGaugeNumber;
    public UIProgressBar m_CargoUIProgressBar;
    public UIGaugeNumber m_DepositedScrapUIGaugeNumber;
    public UIProgressBar m_DepositedScrapUIProgressBar;
    public UIGaugeNumber m_DepositedScrapNeededUIGaugeNumber;
    /// <summary>
    /// Seconds an animation takes to go from its settled value to its target, whatever the size of
    /// the change.
    /// </summary>
    public float m_TimeToFill = 0.49f;
    /// <summary>
    /// Seconds between repeated display updates while an animation runs.
    /// </summary>
    public float m_UIUpdateFrequency = 0.03f;

    /// <summary>
    /// Settled value, changed only when an animation reaches its target, so every interpolation
    /// step starts from here.
    /// </summary>
    private int m_CurrentCargoAmount = 0;
    private int m_CurrentDepotAmount = 0;
    private int m_DiffCargo = 0;
    private int m_DiffDepot = 0;
    private int m_TargetCargoAmount = 0;
    private int m_TargetDepotAmount = 0;
    private int m_CargoCapacity = 0;
    private int m_DepotCapacity = 0;
    private float m_DepotTime = 0;
    private float m_CargoTime = 0;

    public void OnEnable()
    {
        // message
        Messenger<int, int>.AddListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);

        Messenger<int, int>.AddListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
    }

    public void OnDisable()
    {
        // message
        Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
        Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerDepositedScrapAltered", OnPlayerDepositedScrapAltered);
    }

    private void OnPlayerScrapAltered(ref int Current, ref int Capacity)
    {
        // A capacity change alone is enough to start an update, so the bar is redrawn against the
        // new capacity.
        bool capacityChanged = (m_CargoCapacity != Capacity);
        m_CargoCapacity = Capacity;
        m_TargetCargoAmount = Current;
        m_DiffCargo = m_TargetCargoAmount - m_CurrentCargoAmount;

        // A change that arrives while the update is already repeating does not restart the clock.
        // m_DiffCargo is recomputed from the settled start value, so the running animation bends
        // toward the new target from its original start time.
        if ((Mathf.Abs(m_DiffCargo) > 0 || capacityChanged) && !IsInvoking("UpdateCargoDisplay"))
        {
            m_CargoTime = Time.time;

            InvokeRepeating("UpdateCargoDisplay", 0, m_UIUpdateFrequency);
        }
    }

    private void UpdateCargoDisplay()
    {
        // Linear interpolation: with a settled value of 0, a target of 100 and m_TimeToFill 0.49,
        // 0.245 s after the start this gives 50. The cast truncates toward zero.
        int currentProgressToNext = (int)(m_CurrentCargoAmount + ((m_DiffCargo) * ((Time.time - m_CargoTime) / m_TimeToFill)));

        // Once the value reaches or passes the target in the direction of travel, it snaps to the
        // exact target, stops repeating and clears the difference. A zero difference, as in a
        // capacity-only change, finishes on the first call.
        if ((m_DiffCargo >= 0 && currentProgressToNext >= m_TargetCargoAmount) || (m_DiffCargo < 0 && currentProgressToNext <= m_TargetCargoAmount))
        {
            m_CurrentCargoAmount = m_TargetCargoAmount;
            currentProgressToNext = m_TargetCargoAmount;
            CancelInvoke("UpdateCargoDisplay");
            m_DiffCargo = 0;
        }

        if (null != m_CargoUIGaugeNumber)
        {
            m_CargoUIGaugeNumber.SetValue(currentProgressToNext);
        }

        if (null != m_CargoUIProgressBar)
        {
            m_CargoUIProgressBar.Value = (float)currentProgressToNext / (float)m_CargoCapacity;
        }
    }

    private void OnPlayerDepositedScrapAltered(ref int Deposited, ref int LevelThreshold)
    {
        // A negative LevelThreshold means no threshold is given: the stored capacity is kept and
        // not counted as changed.
        bool capacityChanged = (LevelThreshold < 0 ? false : !(m_DepotCapacity == LevelThreshold));
        m_DepotCapacity = (LevelThreshold < 0 ? m_DepotCapacity : LevelThreshold);
        m_TargetDepotAmount = Deposited;
        m_DiffDepot = m_TargetDepotAmount - m_CurrentDepotAmount;

        if ((Mathf.Abs(m_DiffDepot) > 0 || capacityChanged) && !IsInvoking("UpdateDepositedScrapDisplay"))
        {
            m_DepotTime = Time.time;

            InvokeRepeating("UpdateDepositedScrapDisplay", 0, m_UIUpdateFrequency);
        }
    }

    private void UpdateDepositedScrapDisplay()
    {
        int currentProgressToNext = (int)(m_CurrentDepotAmount + ((m_DiffDepot) * ((Time.time - m_DepotTime) / m_TimeToFill)));

        if ((m_DiffDepot >= 0 && currentProgressToNext >= m_TargetDepotAmount) || (m_DiffDepot < 0 && currentProgressToNext <= m_TargetDepotAmount))
        {
            m_CurrentDepotAmount = m_TargetDepotAmount;
            currentProgressToNext = m_TargetDepotAmount;
            CancelInvoke("UpdateDepositedScrapDisplay");
            m_DiffDepot = 0;
        }

        if (null != m_DepositedScrapUIGaugeNumber)
        {
            m_DepositedScrapUIGaugeNumber.SetValue(currentProgressToNext);
        }

        if (null != m_DepositedScrapUIProgressBar)
        {
            m_DepositedScrapUIProgressBar.Value = (float)currentProgressToNext / (float)m_DepotCapacity;
        }

        if (null != m_DepositedScrapNeededUIGaugeNumber)
        {
            // Shows how much is still needed; capacity 1000 with 400 shown gives 600.
            m_DepositedScrapNeededUIGaugeNumber.SetValue(m_DepotCapacity - currentProgressToNext);
        }
    }
}
