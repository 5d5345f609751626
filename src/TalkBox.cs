/*
 * Queues portrait-and-text dialog requests from the "DisplayDialog" message and shows them one at
 * a time in a panel anchored to the energy panel, or to the orthographic camera if there is no
 * energy panel. FixedUpdate opens the next entry whenever the box is closed. A once-per-second
 * CheckTimer closes the box after m_TalkBoxDisplayTime seconds, which lets the next entry show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ENDGames.Localization;

public class TalkBox : MonoBehaviour
{
	[Serializable]
    public class TalkEntry
    {
        public string m_PortraitName;
        public string m_DialogText;
    }
	
	private List<TalkEntry> m_QueueContents = new List<TalkEntry>();
    
	 /// <summary>
	 /// Seconds each entry stays open; at zero or below, DisplayDialog returns at once, so queued
	 /// entries never show.
	 /// </summary>
	 public float m_TalkBoxDisplayTime = 25.0f;
	
	public PackedSprite m_TalkingHeadsSprite;
    public SpriteText m_DialogText;
	
	private UIPanel m_MyPanel;
	private bool m_Opened = false;
	
	private float m_StartTime;
	private float m_TimeAlive;
	
	void OnEnable()
	{
		GameObject Camera = GameObject.Find("OrthographicCamera");
		
		if(null != Camera)
		{		
			Camera CamCom = Camera.gameObject.GetComponent<Camera>();
			
			if(null != Camera)
			{
				// Set the UI Camera on the TalkBox to the camera found
				EZScreenPlacement ezScreenPlace = this.gameObject.GetComponent<EZScreenPlacement>();
				
				if(null != ezScreenPlace)
				{
					ezScreenPlace.renderCamera = CamCom;
					
					// Anchor to the Energy Panel if present.
					GameObject energyPanel = GameObject.Find("UI_Panel_Energy");
					if(energyPanel != null)
					{
						ezScreenPlace.relativeObject = energyPanel.transform;
						transform.parent = energyPanel.transform;
					}
					else
					{
						ezScreenPlace.relativeObject = CamCom.transform;
					}
					
					m_MyPanel = this.gameObject.GetComponent<UIPanel>();
					if(null == m_MyPanel)
					{
						Debug.Log("No TalkBox Helper Panel Found!");
					}
					else
					{
						// The panel starts dismissed, and m_Opened being false lets FixedUpdate
						// open it for the first queued entry.
						m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
						m_Opened = false;
					}
				}
			}
		}
		Messenger<string, string>.AddListener(this.gameObject, "DisplayDialog", OnDisplayRequest);
	}
	
	void OnDisable()
	{
        Messenger<string, string>.RemoveListener(this.gameObject, "DisplayDialog", OnDisplayRequest);
	}
	
	// Use this for initialization
	void Start () 
	{
	}
	
	void FixedUpdate ()
	{
		if(!m_Opened && m_QueueContents.Count > 0)
		{
			DisplayDialog();
		}
	}
	
	private void CheckTimer()
	{
		if(m_Opened)
		{
			float NOW = Time.time;
			
			// With the default of 25 seconds and a check every second from opening, the box closes
			// on the first check at or after 25 seconds.
			m_TimeAlive = NOW - m_StartTime;
			
			if(m_TimeAlive >= m_TalkBoxDisplayTime)
			{
				CancelInvoke("CheckTimer");
                FinishDialog();
			}
		}
	}
	
	private void FinishDialog()
	{
		m_TimeAlive = 0.0f;
		m_Opened = false;
		m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissBack);
	}
    
	private void OnDisplayRequest(ref string PortraitName, ref string dialogText)
	{
        TalkEntry newEntry = new TalkEntry();
        newEntry.m_PortraitName = PortraitName;
        newEntry.m_DialogText = dialogText;
        m_QueueContents.Add(newEntry);
	}
	
	private void DisplayDialog()
	{
		if(m_TalkBoxDisplayTime <= 0.0f)
			return;
		
        m_TimeAlive = 0.0f;
		m_StartTime = Time.time;

        // Show dialog box
		if(m_QueueContents.Count > 0)
		{
            // Takes only the oldest entry; removing it inside the loop works because the loop
            // breaks before the enumerator advances again.
            foreach (TalkEntry Item in m_QueueContents)
            {
				m_DialogText.Text = Item.m_DialogText;
                m_TalkingHeadsSprite.PlayAnim(Item.m_PortraitName);
                m_QueueContents.Remove(Item);
				break;
            } // foreach

		}//	end Show dialog box
        
		m_Opened = true;
		m_MyPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
        // The first check runs at once, then every second until CheckTimer cancels it.
        InvokeRepeating("CheckTimer", 0.0f, 1.0f);
	}
}
