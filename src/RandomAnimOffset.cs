/*
 * At Start, offsets this object's default clip so copies do not play in step. It scales the clip's
 * state speed by a random factor and jumps to a random point in the clip. It logs a warning and
 * returns if the Animation, the clip or its state is missing.
 */
using UnityEngine;

public class RandomAnimOffset : MonoBehaviour 
{
	public float m_MinAnimationOffsetValue = 0.8f;
	public float m_MaxAnimationOffsetValue = 1.3f;

	// Use this for initialization
	void Start () 
	{
		if(null == GetComponent<Animation>())
		{
			Debug.LogWarning("Trying to play RandomAnimOffset on object without Animation component (" + name + ")");
			return;
		}
		
		if(null == GetComponent<Animation>().clip)
		{
			Debug.LogWarning("Trying to play RandomAnimOffset on object without AnimationClip (" + name + ")");
			return;
		}
		
		if(null == GetComponent<Animation>()[GetComponent<Animation>().clip.name])
		{
			Debug.LogWarning("Trying to play RandomAnimOffset on object with an invalid AnimationState (" + name + ") [" + GetComponent<Animation>().clip.name + "]");
			return;
		}
		
		// Multiplies the existing speed; the defaults give 0.8 to 1.3 times that speed.
		GetComponent<Animation>()[GetComponent<Animation>().clip.name].normalizedSpeed *= Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
		GetComponent<Animation>()[GetComponent<Animation>().clip.name].normalizedTime = Random.value;
	}
}
