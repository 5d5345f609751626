/*
 * StartTimer broadcasts the combiner start with its tier and option, then broadcasts the end
 * message after CombineTime seconds.
 */
using UnityEngine;

public class DragonCombinerTimer : MonoBehaviour 
{
	public float CombineTime = 5.0f;
	
	public void StartTimer(int combinerTier, int optionID)
	{
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.StartDragonCombiner, ref combinerTier, ref optionID);
		Invoke("StopTimer", CombineTime);
	}
	
	private void StopTimer()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.EndDragonCombiner);
	}
}
