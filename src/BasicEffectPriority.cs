using UnityEngine;

public class BasicEffectPriority : MonoBehaviour {
	
	public bool m_HighPriority = false;
	public bool m_LocalPlayerOnly = false;
	
	public bool ShouldPlay { get { return m_ShouldPlay; } }
	
	protected ParticleEmitter[] m_MyEmitters;
	protected Renderer[] m_MyRenderers;
	
	protected bool m_ShouldPlay = true;
	// Use this for initialization
	public void Awake () {
		m_MyEmitters = GetComponentsInChildren<ParticleEmitter>();
		m_MyRenderers = GetComponentsInChildren<Renderer>();
	}
	
	/// <summary>
	/// Hides this part when the game is prioritizing performance and it is not high priority, or
	/// when it is local-only and the effect belongs to another player. Otherwise renderers are
	/// turned back on, so a pooled instance hidden on an earlier play shows again.
	/// </summary>
	public void OnPlay(bool EffectBelongsToLocalPlayer)
	{
		// could be a material in the future instead of a render
		// if we did this we would need to save off all the materials
		// that would have been applied and then apply them when turning
		// the renderer back on.
		if((PerformanceManager.m_NeedToPrioritize  && !m_HighPriority) ||
			(m_LocalPlayerOnly && !EffectBelongsToLocalPlayer))
		{
			foreach( ParticleEmitter emitter in m_MyEmitters )
			{
				emitter.emit = false;
			}
			
			foreach(Renderer renderer in m_MyRenderers)
			{
				renderer.enabled = false;
			}
			
			m_ShouldPlay = false;
		}
		else
		{
			foreach(Renderer renderer in m_MyRenderers)
			{
				renderer.enabled = true;
			}
		
			m_ShouldPlay = true;
		}
		
	}
	
}
