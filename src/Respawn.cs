/*
 * Keeps a running respawn time reduction for this object: the add message accumulates into it, and
 * the get message writes it back through the ref argument.
 */
using UnityEngine;

public class Respawn : MonoBehaviour
{
	public float m_RespawnTimeForShip = 0f; // zero means no change
	protected float m_RespawnTimeReduction = 0f;

	protected void OnEnable()
	{
		Messenger<float>.AddListener(gameObject, MsgKeys.GetRespawnTimeReduction, OnGetRespawnTimeReduction);
		Messenger<float>.AddListener(gameObject, MsgKeys.AddRespawnTimeReduce, OnAddRespawnTimeReduce);
	}

	protected void OnDisable()
	{
		Messenger<float>.RemoveListener(gameObject, MsgKeys.GetRespawnTimeReduction, OnGetRespawnTimeReduction);
		Messenger<float>.RemoveListener(gameObject, MsgKeys.AddRespawnTimeReduce, OnAddRespawnTimeReduce);
	}

	private void OnGetRespawnTimeReduction(ref float reduction)
	{
		reduction = m_RespawnTimeReduction;
	}

	private void OnAddRespawnTimeReduce(ref float reduction)
	{
		// Amounts add without a bound, so two adds of 2 give a reduction of 4.
		m_RespawnTimeReduction += reduction;
	}
}
