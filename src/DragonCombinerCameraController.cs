/*
 * Keeps a list of DragonCombinerListener components. When the combiner start or end message
 * arrives, it calls StartDragonCombiner or EndDragonCombiner on every entry that is not null. The
 * list is filled from listeners found when this component is enabled and from listeners that
 * announce themselves through the register message. Destroyed listeners compare equal to null, so
 * they are skipped, but they are never removed from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragonCombinerCameraController : MonoBehaviour {

	/// <summary>
	/// Shared by the start and end handlers. Entries are only ever added, so the list grows across
	/// enables.
	/// </summary>
	public List<DragonCombinerListener> m_RegisteredCombinerListeners = new List<DragonCombinerListener>();

	public void OnEnable()
	{
		// FindObjectsOfType only returns active objects, so listeners made inactive after their
		// Awake reach this list through the register message instead.
		DragonCombinerListener[] lListeners = FindObjectsOfType(typeof(DragonCombinerListener)) as DragonCombinerListener[];
		if (lListeners != null)
		{
			for (int lIter = 0; lIter < lListeners.Length; ++lIter)
			{
				m_RegisteredCombinerListeners.Add(lListeners[lIter]);
			}
		}
		
		// Each subscription here is matched by a removal in OnDisable, so a disabled controller
		// receives none of these messages.
		Messenger<int, int>.AddListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.AddListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
		Messenger<DragonCombinerListener>.AddListener(gameObject, "RegisterDragonCombinerListener", OnRegisterDragonCombinerListener);
	}
	
	public void OnDisable()
	{
		Messenger<int, int>.RemoveListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.RemoveListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
		Messenger<DragonCombinerListener>.RemoveListener(gameObject, "RegisterDragonCombinerListener", OnRegisterDragonCombinerListener);
	}	

	/// <summary>
	/// The tier and option arguments are not used here; every listener is switched the same way.
	/// </summary>
	private void OnStartDragonCombiner(ref int combinerTier, ref int optionID)
	{
		for (int lIter = 0; lIter < m_RegisteredCombinerListeners.Count; ++lIter)
		{
			if (m_RegisteredCombinerListeners[lIter] != null)
			{
				m_RegisteredCombinerListeners[lIter].StartDragonCombiner();
			}
		}
	}
	
	private void OnEndDragonCombiner()
	{
		for (int lIter = 0; lIter < m_RegisteredCombinerListeners.Count; ++lIter)
		{
			if (m_RegisteredCombinerListeners[lIter] != null)
			{
				m_RegisteredCombinerListeners[lIter].EndDragonCombiner();
			}
		}
	}
	
	private void OnRegisterDragonCombinerListener(ref DragonCombinerListener listener)
	{
		if (listener != null)
		{	
			// Contains keeps a listener that announces itself more than once from being stored
			// twice through this path.
			if (!m_RegisteredCombinerListeners.Contains(listener))
			{
				m_RegisteredCombinerListeners.Add(listener);
			}
		}
	}
}
