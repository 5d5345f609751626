/*
 * Plays the child particle emitters one after another on a repeating cycle. OnEnable gathers and
 * name-sorts the emitters and switches off their continuous emission. Update runs a cooldown
 * timer, and when it elapses BeginSequence calls StepSequence every m_StepDelay seconds, firing
 * one emitter per step. After the last emitter, EndSequence stops the repeat, resets the timer and
 * rewinds the index.
 */
using UnityEngine;

public class FXSequenceLights : MonoBehaviour {
	// Using this to fire off lights in order or reverse.

	public bool					m_ReverseOrder = false;

	public float				m_Cooldown = 1.0f;  // Delay before looping/restarting
	public float 				m_StepDelay = 0.5f; // Time between block of lights
	
	// ui emitter sequence
	private int					m_CurrentEmitterIndex = 0;
	private ParticleEmitter[] 	m_LightParticleSequence;

	private Timer 				m_CooldownTimer;

	// Use this for initialization
	public void OnEnable () 
	{
		m_CooldownTimer = new Timer ( m_Cooldown, false );
		
		// The sort order fixes the firing order: names "L1","L2","L3" fire L1 first, or L3 first
		// when m_ReverseOrder is set.
		m_LightParticleSequence = GetComponentsInChildren<ParticleEmitter>();
		System.Array.Sort( m_LightParticleSequence, CompareLightParticlesByName );
		
		// all emitters disabled to start
		foreach ( ParticleEmitter emitter in m_LightParticleSequence )
			emitter.emit = false;		
	}
	
	// Update is called once per frame
	public void Update () 
	{
		// The timer is ticked only while it has not elapsed, so it stays idle during a run until
		// EndSequence resets it.
		if ( !m_CooldownTimer.GetIsElapsed() )
		{
			m_CooldownTimer.Update ( Time.deltaTime );
			
			if ( m_CooldownTimer.GetIsElapsed() )
			{
				BeginSequence();	
			}
		}
	}
	
	//------------------------------------------------------------------------------
	// sequence state
	//------------------------------------------------------------------------------
	
	private void BeginSequence()
	{
		// With no child emitters the length is 0, so no repeat starts and the elapsed timer is
		// never reset; the effect then stops.
		if ( m_CurrentEmitterIndex < m_LightParticleSequence.Length )
			InvokeRepeating( "StepSequence", 0.01f, m_StepDelay );
	}
	
	private void StepSequence()
	{	
		// Emit() fires a single burst rather than turning continuous emission back on.
		if ( null != m_LightParticleSequence[m_CurrentEmitterIndex] )
			m_LightParticleSequence[m_CurrentEmitterIndex].Emit();
		
		// The index is shared with EndSequence, which rewinds it to 0 so the next cycle starts
		// from the first emitter again.
		m_CurrentEmitterIndex++;
		if ( m_CurrentEmitterIndex >= m_LightParticleSequence.Length)
		{
			EndSequence();
		}
	}
	
	private void EndSequence()
	{
		CancelInvoke( "StepSequence" );
		
		m_CooldownTimer.Reset();		
		m_CurrentEmitterIndex = 0;
	}	
	
	//------------------------------------------------------------------------------
	// util
	//------------------------------------------------------------------------------
	
	private int CompareLightParticlesByName( ParticleEmitter A, ParticleEmitter B )
	{
		if ( m_ReverseOrder )
			return B.name.CompareTo( A.name );
	 	
		return A.name.CompareTo( B.name );
	}
}
