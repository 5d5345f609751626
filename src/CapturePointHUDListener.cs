/*
 * Switches a pair of team discs when CapturePointCaptured arrives for the spawner whose ID equals
 * m_SpawnerID: team -1 hides both, team 0 shows only m_BluDisc, and any other team shows only
 * m_RedDisc.
 */
using UnityEngine;
using uLink;

public class CapturePointHUDListener : uLink.MonoBehaviour
{
  public int m_SpawnerID = -1;

  public GameObject m_RedDisc;
  public GameObject m_BluDisc;

  
  public void OnEnable()
  {
    Messenger<int, int, Transform>.AddListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
  }

  public void OnDisable()
  {
    Messenger<int, int, Transform>.RemoveListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
  }

  private void OnCapturePointCaptured(ref int TeamCaptured, ref int spawnerID, ref Transform exit)
  {
    ShowDisc(TeamCaptured, spawnerID);
  }
  
  
  private void ShowDisc(int teamCaptured, int spawnerID)
  {
    // Captures of other spawners are ignored, so each listener needs its spawner's ID set.
    if (spawnerID == m_SpawnerID)
    {
      if (teamCaptured == -1)
      {
        m_RedDisc.SetActive(false);
        m_BluDisc.SetActive(false);
      }
      else
      {
        //enable the right team disc
        bool isBlue = (teamCaptured == 0) ? true : false;
        
        m_RedDisc.SetActive(!isBlue);
        m_BluDisc.SetActive(isBlue);
      }
    }
  } 
}
