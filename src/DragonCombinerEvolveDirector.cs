/*
 * Plays a combine animation when the combiner start message arrives. It looks up the new ship form
 * by option ID, spawns display copies of it under the two combine anchors and the result anchor,
 * and brackets the clip with begin and end menu-state broadcasts. Update watches the clip and,
 * once it passes 65 percent of its length, plays the combine effect, raises the result copy to the
 * next tier and hides both combine anchors. The end message stops the clip and destroys the
 * copies. If the Animation has no clip named by m_EvolveAnimation, both handlers do nothing.
 */
using UnityEngine;

public class DragonCombinerEvolveDirector : MonoBehaviour {

	/// <summary>
	/// Anchor for the result copy. When null, no result copy is made.
	/// </summary>
	public Transform m_ResultDragon;
	/// <summary>
	/// Anchor for the first combine copy. RemoveAllChildren and Update use both combine anchors
	/// without null checks, so both must be assigned.
	/// </summary>
	public Transform m_CombineDragon1;
	public Transform m_CombineDragon2;
	
	public BasicEffect m_CombineEffect = null;
	
	/// <summary>
	/// Clip name used for the lookup, play, stop and progress checks.
	/// </summary>
	private string m_EvolveAnimation = "Combine-FlyIn";
	/// <summary>
	/// Set once the 65 percent swap has run, so Update performs it only once per play; reset at
	/// each start.
	/// </summary>
	private bool m_SwappedDragonsForAnimation = false;
	/// <summary>
	/// Tier from the start message. Copies show this tier, and the result copy is raised to this
	/// value plus one at the swap.
	/// </summary>
	private int m_OriginalTier = 1;
	
	// Use this for initialization
	void Start () 
	{
	}

	public void OnEnable()
	{
		Messenger<int, int>.AddListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.AddListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
	}
	
	public void OnDisable()
	{
		Messenger<int, int>.RemoveListener(gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.RemoveListener(gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
	}
	
	/// <summary>
	/// optionID is passed by ref into the ship lookup broadcast, which is expected to fill
	/// lNewForm. If nothing fills it, no copies are spawned, but the clip still plays.
	/// </summary>
	void OnStartDragonCombiner (ref int combinerTier, ref int optionID) 
	{
		if (null == GetComponent<Animation>().GetClip(m_EvolveAnimation))
		{
			// no point in delaying if there's no animation
			// we don't need to broadcast that the animation has begun and ended (OnEndDragonCombiner() will handle surplus EndDragonCombiner calls) 
			return;
		}
		
		// Announces the animation menu state; OnEndDragonCombiner broadcasts the matching end.
		MenuState lNewMenuState = MenuState.DragonEvolveAnim;
		Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref lNewMenuState);
		
		Ship lNewForm = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref optionID, ref lNewForm);

		// Clears copies left from a previous run before new ones are spawned.
		RemoveAllChildren();
		
		m_SwappedDragonsForAnimation = false;
		
		// need to record this before we actually increment the tier!
		m_OriginalTier = combinerTier;
		
		if (null != lNewForm)
		{
			// Each combine copy comes from the same prefab. It has its gameplay components
			// stripped, is told to use normal movement speed and the original tier, and is
			// parented to its anchor. The anchors are re-activated because Update hid them during
			// the last run.
			if (null != m_CombineDragon1 && null != m_CombineDragon2)
			{
				GameObject lCombineDragon1GameObject = Instantiate(lNewForm.gameObject, m_CombineDragon1.position, m_CombineDragon1.rotation) as GameObject;
				PrefabPointer.SetPrefab(lCombineDragon1GameObject, lNewForm.gameObject);
				PanelPlayerPreview.DestroyShipGameplayComponents(lCombineDragon1GameObject);
				lCombineDragon1GameObject.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
				lCombineDragon1GameObject.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);
				lCombineDragon1GameObject.transform.parent = m_CombineDragon1;
				m_CombineDragon1.gameObject.SetActive(true);

				GameObject lCombineDragon2GameObject = Instantiate(lNewForm.gameObject, m_CombineDragon2.position, m_CombineDragon2.rotation) as GameObject;
				PrefabPointer.SetPrefab(lCombineDragon2GameObject, lNewForm.gameObject);
				PanelPlayerPreview.DestroyShipGameplayComponents(lCombineDragon2GameObject);
				lCombineDragon2GameObject.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);								
				lCombineDragon2GameObject.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);
				lCombineDragon2GameObject.transform.parent = m_CombineDragon2;
				m_CombineDragon2.gameObject.SetActive(true);
			}
		
			if (m_ResultDragon != null)
			{
				GameObject lResultDragonGameObject = Instantiate(lNewForm.gameObject, m_ResultDragon.position, m_ResultDragon.rotation) as GameObject;
				PrefabPointer.SetPrefab(lResultDragonGameObject, lNewForm.gameObject);
				PanelPlayerPreview.DestroyShipGameplayComponents(lResultDragonGameObject);
				// The result copy gets the idle speed instead of normal speed.
				lResultDragonGameObject.BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
				lResultDragonGameObject.BroadcastMessage("SetUserShipTier", m_OriginalTier, SendMessageOptions.DontRequireReceiver);
				lResultDragonGameObject.transform.parent = m_ResultDragon;
				m_ResultGameObject = lResultDragonGameObject;
			}
		}
		
		GetComponent<Animation>().Play(m_EvolveAnimation);
	}
	
	/// <summary>
	/// Result copy from the latest start, which Update targets with the effect and the tier raise.
	/// When m_ResultDragon is null, it keeps the copy from an earlier run. That copy has already
	/// been destroyed and compares equal to null, so Update falls back to this object for the
	/// effect.
	/// </summary>
	GameObject m_ResultGameObject = null;				
	
	void OnEndDragonCombiner () 
	{
		// The clip check pairs this EndMenuState broadcast with a BeginMenuState, since a start
		// only gets past the same check when the clip exists.
		if (null != GetComponent<Animation>().GetClip(m_EvolveAnimation))
		{
			GetComponent<Animation>().Stop(m_EvolveAnimation);

			MenuState lNewMenuState = MenuState.DragonEvolveAnim;
			Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref lNewMenuState);
			
			RemoveAllChildren();
		}
	}
	
	/// <summary>
	/// Each child is detached before Destroy because Destroy takes effect at the end of the frame.
	/// Without the detach, childCount would not drop and these while loops would never end.
	/// </summary>
	private void RemoveAllChildren()
	{
		while (m_CombineDragon1.childCount > 0)
		{
			Transform lCombinerChild = m_CombineDragon1.GetChild(0);
			lCombinerChild.parent = null;
			Destroy(lCombinerChild.gameObject);
		}
		
		while (m_CombineDragon2.childCount > 0)
		{
			Transform lCombinerChild = m_CombineDragon2.GetChild(0);
			lCombinerChild.parent = null;
			Destroy(lCombinerChild.gameObject);
		}
		
		if (m_ResultDragon != null)
		{
			while (m_ResultDragon.childCount > 0)
			{
				Transform lCombinerChild = m_ResultDragon.GetChild(0);
				lCombinerChild.parent = null;
				Destroy(lCombinerChild.gameObject);
			}
		}
	}

	// Update is called once per frame
	void Update () 
	{
		// Example: with the clip playing at normalizedTime 0.7, this branch runs once and sets the
		// flag. Later frames skip it until the next start resets the flag.
		if (GetComponent<Animation>().IsPlaying(m_EvolveAnimation) && GetComponent<Animation>()[m_EvolveAnimation].normalizedTime > 0.65f && m_SwappedDragonsForAnimation == false)
		{
			// play the impact effect then make the result dragon invisible!
			if (m_CombineEffect != null)
			{
				// play the powerup effect on the new dragon if possible (need this for the proper light source position!)
				BasicEffect.PlayEffect((null != m_ResultGameObject) ? m_ResultGameObject : gameObject, m_CombineEffect);
			}
			
			if (m_ResultGameObject != null)
			{
				// need to up the tier to the new level at this point!
				m_ResultGameObject.BroadcastMessage("SetUserShipTier", m_OriginalTier + 1, SendMessageOptions.DontRequireReceiver);
			}
			
			// Hides both combine anchors, leaving only the result copy visible; the next start
			// re-activates them.
			m_CombineDragon1.gameObject.SetActive(false);
			m_CombineDragon2.gameObject.SetActive(false);
			
			m_SwappedDragonsForAnimation = true;
		}
	}
}
