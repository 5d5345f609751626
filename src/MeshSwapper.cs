using UnityEngine;

/// <summary>
/// Controls visibility of a transition object
/// </summary>
public class MeshSwapper : MonoBehaviour {
	
	/// <summary>
	/// Is the switch ready to swap the meshes writtin to animation events etc
	/// </summary>
	public float m_DoTheSwap = 0f;
	/// <summary>
	/// Played on the start object, or failing that the end object, or failing that this object,
	/// when the swap begins.
	/// </summary>
	public BasicEffect m_TransitionEffect;
	/// <summary>
	/// Played on this object itself by PlayStartFX, not on the start object.
	/// </summary>
	public BasicEffect m_StartTransitionEffect;
	public GameObject m_ObjectStart;
	public GameObject m_ObjectEnd;
	/// <summary>
	/// Wait between starting the transition effect and flipping visibility. Zero or less skips the
	/// wait, so both happen in the same frame.
	/// </summary>
	public float m_TransitionDelayInSeconds = 0;
	public bool m_HideEndPiecesOnStart = true;
	
	/// <summary>
	/// Have the object meshes been swapped? Can only go from start object to end object once.
	/// </summary>
	protected bool m_MeshesSwapped = false;
	
	# region Mono Methods

	/// <summary>
	/// Kick off the state change when the object is displayed
	/// </summary>
	void OnEnable()
	{
		// If already swapped dont bother
		if (!m_MeshesSwapped)
		{
			// Unity stops coroutines when the object is deactivated, so each enable before the
			// swap starts polling again.
			StartCoroutine("CheckForAnimationTrigger");
		}
	}

	/// <summary>
	/// Hide the end object until the swap happens
	/// </summary>
	void Start()
	{
		// Initially hide the second object
		if ( m_HideEndPiecesOnStart && null != m_ObjectEnd)
		{
			// Start runs once, so the end object stays hidden until SwapMeshesAfterDelay shows it.
			Utilities.HideAllRecursively(m_ObjectEnd, true);
		}		
	}
	
	/// <summary>
	/// Play the start object fx
	/// </summary>
	public void PlayStartFX()
	{
		if (null != m_StartTransitionEffect)
		{
			BasicEffect.PlayEffect(this.gameObject, m_StartTransitionEffect);
		}
	}

	# endregion

	# region Helper Methods
	
	/// <summary>
	/// Check one a frame for an event from the animation system to say its time to deflate the start object and start the end one
	/// </summary>
	/// <returns>
	/// A <see cref="System.Collections.IEnumerator"/>
	/// </returns>
	System.Collections.IEnumerator CheckForAnimationTrigger()
	{
		// Any value above zero fires the swap. Zero or negative keeps polling once per frame.
		while (m_DoTheSwap <= 0)
		{
			// Keep checking until m_DoTheSwap is over zero
			yield return null;
		}
		
		StartCoroutine(SwapMeshesAfterDelay(m_ObjectStart, m_ObjectEnd, m_TransitionDelayInSeconds));
		
	}

	/// <summary>
	/// Swap the meshes for the transition in the start and end objects
	/// </summary>
	/// <param name='startObject'>
	/// Start object.
	/// </param>
	/// <param name='endObject'>
	/// End object.
	/// </param>
	private System.Collections.IEnumerator SwapMeshesAfterDelay(GameObject startObject, GameObject endObject, float delay)
	{		
		// Set before any waiting, so a later OnEnable will not start polling again. The swap only
		// goes one way.
		m_MeshesSwapped = true;
		
		if (null != m_TransitionEffect)
		{
			if (null != m_ObjectStart)
			{
				BasicEffect.PlayEffect(m_ObjectStart, m_TransitionEffect);
			}
			else if ( null != m_ObjectEnd)
			{
				BasicEffect.PlayEffect(m_ObjectEnd, m_TransitionEffect);
			}
			else
			{
				BasicEffect.PlayEffect(gameObject, m_TransitionEffect);
			}
		}
		
		// With a delay of 1.5 the effect starts now and the objects flip 1.5 seconds later.
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		// The start object is hidden before the end object is shown.
		if (null != m_ObjectStart)
		{
			Utilities.HideAllRecursively(m_ObjectStart, true);
		}
		
		if (null != m_ObjectEnd)
		{
			Utilities.HideAllRecursively(m_ObjectEnd, false);
		}
	}
	
	# endregion
	
}
