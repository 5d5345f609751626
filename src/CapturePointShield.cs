/*
 * When this object is destroyed, OnDestroy finds the CapturePointSpawner that spawned it, tells
 * the spawner its immunity objects are gone and makes the spawned point capturable; on a server it
 * also sends the spawner ID through NetworkObject.sm_Self.SendCPDestroyedRPC. The static
 * OnCapturePointShieldDestroyed repeats those two steps on a connected client, finding the point
 * by spawner ID.
 */
using UnityEngine;
using uLink;

public class CapturePointShield : UnityEngine.MonoBehaviour
{
	void OnDestroy()
	{
      Spawnable spawnable = GetComponent<Spawnable>();
      int capturePointId = -1;
      if (spawnable != null)
      {
        GameObject spawningGameObject = spawnable.GetSpawningGameObject();
        if (spawningGameObject == null)
        {
          // Without a spawning object there is no spawner to notify.
          return;
        }
        
        CapturePointSpawner capturePointSpawner = spawningGameObject.GetComponent<CapturePointSpawner>();
        if (capturePointSpawner != null)
        {
          capturePointSpawner.ImmunityObjectsDestroyed();
          capturePointId = capturePointSpawner.m_SpawnerID;
          CapturePoint capturePoint = capturePointSpawner.GetSpawnedCapturePoint();
          if (capturePoint != null)
          {
            capturePoint.SetIsCapturable(true);
          }
          
          if (uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self)
          {
            NetworkObject.sm_Self.SendCPDestroyedRPC(capturePointId);
          }
        }
      }
	}

  public static void OnCapturePointShieldDestroyed(int spawnerID)
  {
    if (uLink.Network.isClient && uLink.Network.status == NetworkStatus.Connected)
    {
      CapturePoint cp = null;
      // cp stays null if no listener answers, and then nothing changes.
      Messenger<int, CapturePoint>.BroadcastToAllListeners("GetCapturePointBySpawnerID", ref spawnerID, ref cp);

      if (cp != null && cp.m_Spawner != null)
      {
        cp.m_Spawner.ImmunityObjectsDestroyed();
        cp.SetIsCapturable(true);
      }
    }
  }
}
