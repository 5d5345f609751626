using UnityEngine;
using System.Collections;

/// <summary>
/// Added to every pooled instance. It receives PoolAwake and OnPoolDestroy and resets trails,
/// emitters, animations and renderers between uses.
/// </summary>
public class GameObjectPoolManaged : MonoBehaviour
{
    //Store the Time.time that the object was last put back into the pool,
    //to handle edge cases where the object been put back into the pool
    //because it timed out, and then used again.
    protected float _poolDisableTime;
    
    protected TrailRenderer[] _trails;
    protected ParticleEmitter[] _emitters;
    protected Animation[] _animations;
    
    protected Renderer[] _renderers_enabled;
    protected Renderer[] _renderers_disabled;
    
	void Awake()
	{
        // On a server or cell server the trail, emitter and renderer lists stay empty, so none of
        // those resets run there; animations are still collected below.
        if(uLink.Network.isServerOrCellServer) 
        {
            _trails = new TrailRenderer[0];
            _emitters = new ParticleEmitter[0];

            _renderers_enabled = new Renderer[0];
            _renderers_disabled = new Renderer[0];
        }
        else
        {
    		_trails = GetComponentsInChildren<TrailRenderer>();
    		_emitters = GetComponentsInChildren<ParticleEmitter>();
            
            System.Collections.Generic.List<Renderer> enabledRenderers = new System.Collections.Generic.List<Renderer>();
            System.Collections.Generic.List<Renderer> disabledRenderers = new System.Collections.Generic.List<Renderer>();
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach(Renderer renderer in renderers)
            {
                // Trail renderers are left out because the trail loops handle them separately.
                if(false == (renderer is TrailRenderer))
                {
                    // The enabled state at Awake is recorded so that OnPoolDestroy can restore it.
                    if(renderer.enabled == true)
                    {
                        enabledRenderers.Add(renderer);
                    }
                    else
                    {
                        disabledRenderers.Add(renderer);
                    }
                }
            }
            _renderers_enabled = enabledRenderers.ToArray();
            _renderers_disabled = disabledRenderers.ToArray();
        }
		
		//disable auto destruct, since we're pooling these things
		//You'll have to if(!activeInHierarchy) to know if the gameobject is not in the pool		
		
		foreach(TrailRenderer trail in _trails)
		{
			trail.autodestruct = false;
		}
		
		ParticleAnimator[] anims = GetComponentsInChildren<ParticleAnimator>();
		foreach(ParticleAnimator anim in anims)
		{
			anim.autodestruct = false;
		}
		
        _animations = GetComponentsInChildren<Animation>();
        foreach(Animation anim in _animations)
        {
            if(anim.playAutomatically == true)
            {
                //Need a call to sample after the playing because the flashing turrets were not so good
                //when just playing the animation.
                anim.Play();
                anim.Sample();
            }
        }
	}
	
	void PoolAwake()
	{
        // Seconds the object spent in the pool.
        float dif = Time.time - _poolDisableTime;
        
        float trailReenableTime = 0.2f;
        
        //Handle re enabling trail renderers delayed so you don't get them stretched.
        foreach(TrailRenderer trail in _trails)
        {
            // A trail stays off until trail.time plus 0.2 s has passed since pooling. Example:
            // time 0.5 and pooled 0.3 s ago gives re-enabling after 0.4 s.
            if(trail.time + trailReenableTime > dif)
            {
                StartCoroutine(EnableTrailDelayed(trail, (trail.time + trailReenableTime) - dif));    
            }
            else
            {
                trail.enabled = true;
            }
        }

		foreach(ParticleEmitter p in _emitters)
		{
		    if(null == p)
		    {
		        continue;
		    }
		    
			p.ClearParticles();
		}
		
        bool needsAnimationsRefreshed = false;
        foreach(Animation anim in _animations)
        {   
            if(null == anim)
            {
                needsAnimationsRefreshed = true;
                continue;
            }
        
            if(anim.playAutomatically == true)
            {
                anim.Play();
                anim.Sample();
            }
        }
        
        // The list is re-read once after the loop; animations found by the refresh are not played
        // on this fetch.
        if(needsAnimationsRefreshed)
        {
            Debug.LogWarning("Had Null Animation Component in PoolAwake, Requiring Refresh: " + name);
            _animations = GetComponentsInChildren<Animation>();
        }
	}
	
	/// <summary>
	/// Stores the time that PoolAwake uses to delay trails, then rewinds animations and restores
	/// each renderer's enabled state from Awake.
	/// </summary>
	void OnPoolDestroy()
	{
	    _poolDisableTime = Time.time;
	    
        //Stop trail renderers making a line to wherever they were
        //when disabled/put in the pool.
        foreach(TrailRenderer trail in _trails)
        {
            if(null != trail)
            {
                trail.enabled = false;
            }
        }

        foreach(Animation anim in _animations)
        {
            if(null != anim)
            {
                anim.Stop();
                anim.Rewind();
            }
        }
        
        foreach(Renderer renderer in _renderers_enabled)
        {
            if(null != renderer)
            {
                renderer.enabled = true;
            }
        }
        
        foreach(Renderer renderer in _renderers_disabled)
        {
            if(null != renderer)
            {
                renderer.enabled = false;
            }
        }
	}
	
	System.Collections.IEnumerator EnableTrailDelayed(TrailRenderer trail, float delay)
	{
	    // The trail is turned off before waiting, so it stays hidden for the delay plus one frame.
	    trail.enabled = false;
	    yield return new WaitForSeconds(delay);
	    
	    //Wait a frame to ensure that the trail renderer is clear.
	    yield return null;
	    
	    trail.enabled = true;
	}
}
