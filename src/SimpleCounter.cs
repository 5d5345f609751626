using UnityEngine;

public class SimpleCounter : MonoBehaviour
{
	public enum CounterDirection
	{
		Forwards,	// Forward goes towards m_TriggerValue using m_StartingValue
		Backwards	// Backwards goes towards m_TriggerValue using m_StartingValue
	};
	public CounterDirection m_Direction;

	public int m_StartingValue;
	public int m_TriggerValue = 1;
	public ContentTrigger m_TriggerToFire;
	public bool m_OneShot = true;

	private int m_CurrentValue;

	/// <summary>
	/// Checked after every change. Forwards fires at &gt;= m_TriggerValue, Backwards at &lt;=. With
	/// start 0, trigger 3 and Forwards, three increments of 1 fire on the third.
	/// </summary>
	public void IncrementSpawner(int incrementAmount)
	{
		m_CurrentValue += incrementAmount;
		if (CheckStatus())
		{
			TriggerCounter();
		}
	}

	public void DecrementSpawner(int decrementAmount)
	{
		m_CurrentValue -= decrementAmount;
		if (CheckStatus())
		{
			TriggerCounter();
		}
	}

	private void TriggerCounter()
	{
		// A one-shot counter that has fired is inactive, and changes that still reach it fire nothing.
		if (m_OneShot && !gameObject.activeSelf)
		{
			return;
		}
		
		if (null != m_TriggerToFire)
		{
			m_TriggerToFire.FireTrigger (m_TriggerToFire.m_OneShotTrigger);
		}
		
		// When one-shot, the value is not reset. Otherwise it returns to m_StartingValue so the
		// counter can fire again.
		if (m_OneShot)
		{
			gameObject.SetActive (false);
		}
		else
		{
			m_CurrentValue = m_StartingValue;
		}
	}

	private bool CheckStatus()
	{
		bool ShouldTrigger = false;
		if (m_Direction == CounterDirection.Forwards)
		{
			if (m_CurrentValue >= m_TriggerValue)
			{
				ShouldTrigger = true;
			}
		}
		else if (m_Direction == CounterDirection.Backwards)
		{
			if (m_CurrentValue <= m_TriggerValue)
			{
				ShouldTrigger = true;
			}
		}
		return ShouldTrigger;
	}

	// Use this for initialization
	void Start ()
	{
		m_CurrentValue = m_StartingValue;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
