using UnityEngine;

/// <summary>
/// Visual effect of within BasicEffect for simple trails. Fades the trail in when started, and out when the events stop.
/// </summary>
[RequireComponent(typeof(TrailRenderer))]
public class TrailEffect : BasicEffect
{
	/// <summary>
	/// The fade states.
	/// </summary>
	private enum FadeState
	{
		/// <summary>
		/// PlayVisual moves to FadingIn, which becomes FadedIn when the timer elapses. StopVisual
		/// with OnlyLoops moves to FadingOut, which becomes FadedOut.
		/// </summary>
		FadingIn, 	//!< Trail is fading in (from zero width/length).
		FadedIn,	//!< Target trail state is reached (but there may be residual visual trail elements)
		FadingOut,	//!< Trail is fading out (from target state).
		FadedOut	//!< No trail is visible.
	}

	#region Inspector Variables
	
	public float m_TrailStartWidth;	//!< Actual trail width at the start (where it is attached).
	public float m_TrailEndWidth;	//!< Actual trail width at the end.
	public float m_TrailLifetime = 1.0f;	//!< Actual trail lifetime in seconds (how long the final visible trail lasts).
	public float m_TrailFadeTime;	//!< Time to fade the width of the trail in.

	#endregion
	
	#region Private Member Variables
	
	private TrailRenderer[] m_TrailRenderers;	//!< List of trail renderers under this effect.

	private FadeState m_FadeState = FadeState.FadedOut;	//!< Current state of the trail.
	private Timer m_FadeTimer;	//!< Timer to track how much time is left in the current fade state.
	
	#endregion
	
	#region Overridden BasicEffect Functions / Properties
	
	/// <summary>
	/// Start() equivalent called by BasicEffectInteractor within Awake(). Used to initialize the effect.
	/// </summary>
	public override void Awake()
	{
		//Call parent's version of this function
		base.Awake();
		
		//Initialize the trail width and lifetime values
		m_TrailStartWidth = Mathf.Max(m_TrailStartWidth, 0f);
		m_TrailEndWidth = Mathf.Max(m_TrailEndWidth, 0f);
		m_TrailLifetime = Mathf.Max(m_TrailLifetime, 0f);
		// Kept above zero because a zero-length Timer never reports elapsed, which would leave the
		// state stuck fading. It also keeps the divisions in GetTrailParameters from dividing by
		// zero.
		m_TrailFadeTime = Mathf.Max(m_TrailFadeTime, 0.0001f);
		
		//Get a list of all of the trail renderers under this effect (usually just one)
		m_TrailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
		
		//Set up the initial state of all of the trails
		foreach (TrailRenderer TempTrailRenderer in m_TrailRenderers)
		{
			//If we let the trail automatically destroy itself when it expires, then there is the possibility it won't be re-enabled when the effect respawns
			TempTrailRenderer.autodestruct = false;
			
			//Start with all of the trails enabled (UpdateTrail will set the fade params based on our fade state)
			TempTrailRenderer.enabled = true;
			// Zero width and lifetime draw nothing until a fade starts.
			TempTrailRenderer.startWidth = 0f;
			TempTrailRenderer.endWidth = 0f;
			TempTrailRenderer.time = 0f;
		}
		
		//Create the timer to track the fading states
		m_FadeTimer = new Timer(m_TrailFadeTime, true);
	}

	public override void OnEnable()
	{
		//Call parent's version of this function
		base.OnEnable();
	}

    public override void OnDisable()
	{
		//Call parent's version of this function
		base.OnDisable();
	}
	
	/// <summary>
	/// Indicates if this effect is currently playing.
	/// </summary>
	public override bool GetIsPlaying()
	{
        // Any fade in progress, and the FadedIn state, count as playing even when the base effect
        // does not.
        if (m_FadeState != FadeState.FadedOut)
        {
            return true;
        }

        return base.GetIsPlaying();
	}

	/// <summary>
	/// Immediately kill the trail at its current position.
	/// </summary>
	public void KillExistingTrails()
	{
		m_FadeState = FadeState.FadedOut;
		m_FadeTimer.Elapse();
		UpdateTrailParameters();
	}

	/// <summary>
	/// Immediately kill all the trails at their current positions.
	/// </summary>
	public static void KillTrailEffects(GameObject obj)
	{
		TrailEffect[] trails = obj.GetComponentsInChildren<TrailEffect>();
		foreach (TrailEffect trail in trails)
		{
            // Detaching first takes the trail out of obj's hierarchy at once, since Destroy only
            // happens at the end of the frame. The TrailManager search below then skips managers
            // under these destroyed objects, and the trail stops following obj.
            trail.transform.parent = null;
            Destroy(trail.gameObject);
		}

		TrailManager[] trailMgrs = obj.GetComponentsInChildren<TrailManager>();
        foreach (TrailManager trailMgr in trailMgrs)
        {
            trailMgr.KillExistingTrails();
        }
	}

    /// <summary>
    /// Immediately kill the trail at its current position, but do NOT destory the object.
    /// </summary>
    public static void KillExistingTrailEffects(GameObject obj)
    {
        // Unlike KillTrailEffects, these objects are kept and only their fade state is ended.
        TrailEffect[] trails = obj.GetComponentsInChildren<TrailEffect>();
        foreach (TrailEffect trail in trails)
        {
            trail.KillExistingTrails();
        }

        TrailManager[] trailMgrs = obj.GetComponentsInChildren<TrailManager>();
        foreach (TrailManager trailMgr in trailMgrs)
        {
            trailMgr.KillExistingTrails();
        }
    }
	
	#endregion
	
	#region Overridden BasicEffectInteractor Functions

	/// <summary>
	/// Called by BasicEffectInteractor when OnPlay event is received by InteractorBehaviour. Used to handle starting effect.
	/// </summary>
	protected override void PlayVisual()
	{
		//Start the fade-in state (go ahead and reset the timer and update the trail immediately)
		m_FadeState = FadeState.FadingIn;
		// Reset restarts from zero and sets the timer running. Playing during a fade-out therefore
		// restarts the fade-in from zero width, not from the current width.
		m_FadeTimer.Reset();
		// This also advances the timer by one Time.deltaTime.
		UpdateTrail();

        //Call parent's version of this function last (to start any animation if necessary)
        base.PlayVisual();
    }

	/// <summary>
	/// Called by BasicEffectInteractor when the TimeScale has changed. Used to update paused state.
	/// </summary>
	protected override void UpdateVisual()
	{
		//Update the fading trail effect
		UpdateTrail();
		
		//Call parent's version of this function last (to update animation time scale if necessary)
		base.UpdateVisual();
	}

	/// <summary>
	/// Called by BasicEffectInteractor when OnStop event is received by InteractorBehaviour. Used to handle stopping the effect.
	/// </summary>
	protected override void StopVisual(bool OnlyLoops)
	{
		//If this is called from an event which indicates it should stop looping PFX, then fade the trail out when it does so
        if (OnlyLoops)
		{
			//Start the fade-out state (go ahead and reset the timer and update the trail immediately)
			m_FadeState = FadeState.FadingOut;
			// Without OnlyLoops the fade state is left as it is, and only the base stop runs.
			m_FadeTimer.Reset();
			UpdateTrail();
		}
		
        //Call parent's version of this function last (to stop any animation if necessary)
        base.StopVisual(OnlyLoops);
    }
	
	#endregion

	#region Private Member Functions
	
	/// <summary>
	/// Gets trail parameter values based on the current fade state. If the values are used to set up the trail parameters, then the fired effect will fade properly.
	/// </summary>
	/// <returns>
	/// Passes back the current trail lifetime and trail width Start/End.
	/// </returns>
	/// <param name='TrailLifetime'>
	/// The value determined for the trail lifetime.
	/// </param>
	/// <param name='TrailStartWidth'>
	/// The value determined for the trail width Start.
	/// </param>
	/// <param name='TrailEndWidth'>
	/// The value determined for the trail width End.
	/// </param>
	private void GetTrailParameters(out float TrailLifetime, out float TrailStartWidth, out float TrailEndWidth)
	{
		//FadePercent indicates how much of the original trail lifetime and width will be displayed
		float FadePercent = 0f;
		
		//Based on the fade state (using the timer), figure out the desired fade percent of the trail lifetime and width
		switch (m_FadeState)
		{
			case FadeState.FadingIn:
				// Fade time 0.5 with 0.2 elapsed gives 0.4. With lifetime 1 and start width 2 that
				// means time 0.4 and start width 0.8.
				FadePercent = m_FadeTimer.GetElapsed() / m_FadeTimer.GetLength();
				break;
			
			case FadeState.FadedIn:
				FadePercent = 1f;
				break;
				
			case FadeState.FadingOut:
				// Runs from 1 down to 0 as the fade-out timer advances.
				FadePercent = m_FadeTimer.GetRemaining() / m_FadeTimer.GetLength();
				break;
			
			case FadeState.FadedOut:
				FadePercent = 0f;
				break;
		}

		//Update the passed values of the trail lifetime and width to match the fade state
		TrailLifetime = FadePercent * m_TrailLifetime;
		TrailStartWidth = FadePercent * m_TrailStartWidth;
		TrailEndWidth = FadePercent * m_TrailEndWidth;
	}
	
	/// <summary>
	/// Updates the parameters of the effect's trails based on the Fade State.
	/// </summary>
	private void UpdateTrailParameters()
	{
		float TrailLifetime = 0f;
		float TrailStartWidth = 0f;
		float TrailEndWidth = 0f;
		
		//Get the values to use for fade-in/out
		GetTrailParameters(out TrailLifetime, out TrailStartWidth, out TrailEndWidth);
		
		//Set all of the trail parameters to match the fade state
		foreach (TrailRenderer TempTrailRenderer in m_TrailRenderers)
		{
			// Every child trail gets the same values, so widths set per renderer in the editor are
			// overwritten.
			TempTrailRenderer.time = TrailLifetime;
			TempTrailRenderer.startWidth = TrailStartWidth;
			TempTrailRenderer.endWidth = TrailEndWidth;
		}
	}
	
	/// <summary>
	/// Called each frame to update the trail state as necessary.
	/// </summary>
	private void UpdateTrail()
	{
		//If the timer has not expired, update it and its state
		if (!m_FadeTimer.GetIsElapsed())
		{
			//Update the timer using deltaTime
			m_FadeTimer.Update(Time.deltaTime);
			
			//If we finished fading in, then go to faded-in mode
			if (m_FadeState == FadeState.FadingIn && m_FadeTimer.GetIsElapsed())
			{
				// Timer.Update clamps elapsed to the length, so on the finishing frame the
				// parameters land exactly on full or zero. After that the timer stays elapsed and
				// the trails are not touched again until the next Reset.
				m_FadeState = FadeState.FadedIn;
			}
			
			//If we finished fading out, then go to faded-out mode
			if (m_FadeState == FadeState.FadingOut && m_FadeTimer.GetIsElapsed())
			{
				m_FadeState = FadeState.FadedOut;
			}
			
			//Update the trails to match the current fade state
			UpdateTrailParameters();
		}
	}
	
	#endregion
}
