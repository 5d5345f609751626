/*
 * Drives a Hephaestus figure from messages. It shows or hides m_Hephaestus and plays the smelting,
 * forging or idle animation on this object's Animation. The smelting and forging messages force
 * the figure visible before choosing a clip.
 */
using UnityEngine;

public class HephaestusListener : MonoBehaviour 
{
	public GameObject m_Hephaestus = null;
	public BasicEffect m_TransitionEffect;
	/// <summary>
	/// Starts true, so a first "show" message plays no transition effect.
	/// </summary>
	protected bool m_HephIsShowing = true;

	void OnEnable()
	{
		Messenger<bool>.AddListener(this.gameObject, "HephStartsSmelting", OnStartSmelting);
		Messenger<bool>.AddListener(this.gameObject, "HephStartsForging", OnStartForging);
		Messenger<bool>.AddListener(this.gameObject, "HephIsShowing", OnShowHeph);
	}

	void OnDisable()
	{
		Messenger<bool>.RemoveListener(this.gameObject, "HephStartsSmelting", OnStartSmelting);
		Messenger<bool>.RemoveListener(this.gameObject, "HephStartsForging", OnStartForging);
		Messenger<bool>.RemoveListener(this.gameObject, "HephIsShowing", OnShowHeph);
	}

	private string m_SmeltingAnimationName = "smelt";
	private string m_ForgingAnimationName = "hammer";
	private string m_IdleAnimationName = "idle";
	
	void OnStartSmelting(ref bool isSmelting )
	{
		bool showHeph = true;
		// Passed through a local, because OnShowHeph takes a ref parameter.
		OnShowHeph(ref showHeph);

		if (isSmelting == true)
		{
			GetComponent<Animation>().Play(m_SmeltingAnimationName);
		}
		else
		{
			// Passing false returns to idle rather than stopping the animation.
			GetComponent<Animation>().Play(m_IdleAnimationName);
		}
	}

	void OnStartForging( ref bool isForging )
	{
		bool showHeph = true;
		OnShowHeph(ref showHeph);

		if (isForging == true)
		{
			GetComponent<Animation>().Play(m_ForgingAnimationName);
		}
		else
		{
			GetComponent<Animation>().Play(m_IdleAnimationName);
		}
	}

	void OnShowHeph( ref bool isShowing )
	{
		// Applied on every call, even when visibility is unchanged, so repeated messages reassert
		// the state.
		Utilities.HideAllRecursively(m_Hephaestus, ! isShowing);
		// The effect plays only when the requested visibility differs from the last recorded one.
		// The recorded state is updated only here, so it changes only while an effect is assigned.
		if (isShowing != m_HephIsShowing  &&  null != m_TransitionEffect)
		{
			BasicEffect.PlayEffect(m_Hephaestus, m_TransitionEffect);
			m_HephIsShowing = isShowing;
		}
	}
}
