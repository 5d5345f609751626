using UnityEngine;

public class AchievementKeeper {
	public GameObject				Listener;
	
	protected PlayerNode			m_Owner;
	
	public AchievementKeeper(PlayerNode owner)
	{
		m_Owner						= owner;
	}
	
	/// <summary>
	/// The player node is set before the reset flag and init, because SetPlayerNode supplies the
	/// ship option ID that the load requests. All keepers hang under one "AchievementKeepers"
	/// object, created on first use.
	/// </summary>
	public void InitListener()
	{
		if(null != m_Owner) {
			Listener				= new GameObject("AchievementKeeper - " + m_Owner.Metrics.Handle + "(" + m_Owner.Metrics.EndAccountID.ToString() +  ")");
			AchievementLoader al	= Listener.AddComponent(typeof(AchievementLoader)) as AchievementLoader;
			if(null != al) {
				al.SetPlayerNode(m_Owner);
				al.AchievementResetRepeatableProgress();
				al.InitializeAchievements();
			}
			GameObject aks			= GameObject.Find("AchievementKeepers");
			if(null == aks) {aks	= new GameObject("AchievementKeepers");}
			Listener.transform.parent = aks.transform;
		}
	}
	
	/// <summary>
	/// Destroying the object also removes its loader and every trigger added to it.
	/// </summary>
	public void DestroyListener()
	{
		if(null != Listener) {
			GameObject.Destroy(Listener);
			Listener				= null;
		}
	}
	
	public GameObject GetListener(GameObject defaultObj)
	{
		return (null != Listener) ? Listener : defaultObj;
	}
	
}
