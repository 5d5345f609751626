/*
 * Marks the current target. A target update carrying an object shows this whole hierarchy, replays
 * the animation from the start and points FollowXY at the object's transform. A null object hides
 * the marker and clears the follow target. Update hides the marker whenever FollowXY has no
 * target, which includes a target that has been destroyed, because destroyed objects compare equal
 * to null.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
[RequireComponent(typeof(FollowXY))]
[RequireComponent(typeof(Renderer))]
public class DrawTargetObjectListener : MonoBehaviour 
{
	protected Renderer m_Renderer = null;
	protected FollowXY m_FollowXY = null;
	protected Animation m_Animation = null;
	
	public void Awake()
	{
		m_Renderer = GetComponent<Renderer>();
		m_Animation = GetComponent<Animation>();
		m_FollowXY = GetComponent<FollowXY>();
		
		ShowObject(false);
	}
	
	public void OnEnable()
	{
		Messenger<GameObject>.AddListener(gameObject, MsgKeys.UpdateTargetObject, OnSetTarget);
	}
	
	public void OnDisable()
	{
		Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.UpdateTargetObject, OnSetTarget);
	}
	
	public void Update()
	{
		// Runs every frame, so the marker disappears within a frame of its target going away.
		if (m_FollowXY != null && m_FollowXY.m_FollowTarget == null)
		{
			// target probably got destroyed, kill the click target!
			ShowObject (false);						
		}
	}
	
	protected void OnSetTarget(ref GameObject FollowObject)
	{
		if (null == FollowObject)
		{
			ShowObject(false);
			// update the widget to follow nothing
			if (m_FollowXY != null)
			{	
				m_FollowXY.m_FollowTarget = null;
			}
		}
		else
		{
			ShowObject(true);
			PlayAnimation ();
			// update the widget to follow this object
			if (m_FollowXY != null)
			{	
				m_FollowXY.m_FollowTarget = FollowObject.transform;
			}
		}
	}
	
	private void ShowObject(bool show)
	{
		// Hides or shows the whole hierarchy, not only this renderer. The flag is inverted because
		// the helper takes a hide flag.
		Utilities.HideAllRecursively(gameObject, !show);
	}
	
	private void PlayAnimation()
	{
		m_Animation.Rewind();
		m_Animation.Sample();
		m_Animation.Play();
	}
}
