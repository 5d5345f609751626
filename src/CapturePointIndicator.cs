/*
 * Uses a stopped animation clip as a capture progress bar: Start shows it full or empty from the
 * team this object reports through GetTeam, and each CaptureStatusUpdate seeks the clip to the
 * reported fraction.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class CapturePointIndicator : MonoBehaviour
{
  string m_CaptureAnimation = "Anim_CapturePoint-progress";

  private Animation m_Animation;

	public void Awake()
  {
		m_Animation = GetComponent<Animation>();
  }
	
	public void Start()
  {
		int owningTeam = -1;
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref owningTeam, true);
		
		//full
		if (owningTeam > -1){
			m_Animation[m_CaptureAnimation].normalizedTime = 1;
		} else {//empty
			m_Animation[m_CaptureAnimation].normalizedTime = 0;
		}
		
		// Playing and then setting speed to 0 holds the clip at the chosen normalizedTime.
		m_Animation.Play(m_CaptureAnimation);
		m_Animation[m_CaptureAnimation].speed = 0;
	}

  public void OnEnable()
  {
    Messenger<float, int>.AddListener(gameObject, MsgKeys.CaptureStatusUpdate, OnCaptureUpdate);
  }

  public void OnDisable()
  {
    Messenger<float, int>.RemoveListener(gameObject, MsgKeys.CaptureStatusUpdate, OnCaptureUpdate);
  }

  private void OnCaptureUpdate(ref float percent, ref int owningTeam)
  {
    m_Animation.Play(m_CaptureAnimation);
    m_Animation[m_CaptureAnimation].speed = 0;
    m_Animation[m_CaptureAnimation].normalizedTime = percent;
    
  }
}
