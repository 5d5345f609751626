using UnityEngine;

/* This panel helper is here to help other things to disable/enable
 * their child scripts. It should be attached to objects that are either
 * the parents of all the effected scripts, or the only object to be effected.
 * Keywords are "Active", which uses GameObject.SetActive(), "Render", which
 * is for when the top object can't be disabled for some reason and only
 * renderers will be turned on/off, and "Alpha", which will change the alpha
 * that SpriteText or sprites are using to draw themselves. */
public class PanelActivationHelper : PanelUtility
{
	/// <summary>
	/// Only one mode applies per helper.
	/// </summary>
	public enum ActivationType
	{
		ACTIVE,
		RENDER,
		ALPHA
	}
	
	public ActivationType m_ActivationType;
	public bool m_IncludeSelf;
	
	private void Activate(bool enable)
	{
		// Tests the component's own enabled flag, not the argument, so a disabled helper ignores
		// both show and hide.
		if(enabled==false)
			return;
		
		switch(m_ActivationType)
		{
			case ActivationType.ACTIVE:
		    	SetChildrenActive(enable);
				break;
			case ActivationType.RENDER:
		    	SetChildrenRender(enable);
				break;
			case ActivationType.ALPHA:
		    	SetChildrenAlpha(enable);
				break;
		}
	}
	
	private void SetChildrenActive(bool enable)
	{
		// With m_IncludeSelf only this object is toggled. Its children follow through the
		// hierarchy but keep their own active flags.
		if(m_IncludeSelf)
		{
			gameObject.SetActive(enable);
			return;
		}
		
		Transform t = transform;
        int numChildren = t.childCount;
        // Direct children only; deeper objects follow their parent.
        for(int i = 0; i < numChildren; ++i)
        {
            Transform childTransform = t.GetChild(i);
            childTransform.gameObject.SetActive(enable);
        }
	}
	
	private void SetChildrenRender(bool enable)
	{
		// Searches the whole subtree, inactive objects included. Colliders are switched along with
		// renderers so hidden parts also stop receiving collisions and raycasts.
		Renderer[] rs = GetComponentsInChildren<Renderer>(true);
		foreach(Renderer r in rs)
		{
			if(!m_IncludeSelf && r.gameObject == gameObject)
				continue;
			r.enabled = enable;
		}
		
		Collider[] cs = GetComponentsInChildren<Collider>(true);
		foreach(Collider c in cs)
		{
			if(!m_IncludeSelf && c.gameObject == gameObject)
				continue;
			c.enabled = enable;
		}
	}
	
	private void SetChildrenAlpha(bool enable)
	{
		// Alpha is either 0 or 1, nothing in between.
		gameObject.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(enable==false?0:1, false);
	}
}
