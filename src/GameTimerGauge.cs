/*
 * Binds the required UIGaugeTime to the match timer obtained by broadcasting "GetMatchTimer",
 * retrying until a listener supplies one. It then refreshes the gauge from that timer every frame.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIGaugeTime))]
public class GameTimerGauge : MonoBehaviour
{
    protected UIGaugeTime m_Gauge;
    
	void Awake () 
	{
        GetTimer();
	}
    
    void GetTimer()
    {
        Timer match = null;
        if(false == Messenger<Timer>.BroadcastToAllListeners("GetMatchTimer", ref match) || match == null)
        {
            //Matchmaking isn't complete, and so this doesn't work yet.
            //Try again next frame.
            Invoke("GetTimer", 0.0f);
            return;
        }
        
        m_Gauge = GetComponent<UIGaugeTime>();
        m_Gauge.SetTimer(match);
        
        // Started by name, so it can also be stopped by name with StopCoroutine.
        StartCoroutine("UpdateTimer");
    }
    
    System.Collections.IEnumerator UpdateTimer()
    {
        while(true)
        {
            m_Gauge.RefreshValueFromTimer();
            yield return null;
        }
    }
}
